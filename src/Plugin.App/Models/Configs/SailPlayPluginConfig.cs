/*
 * Holds plug-in settings; a new config already has one SailPlay account, and its server has a
 * default address.
 */
namespace Plugin.App.Models.Configs
{
    public class SailPlayPluginConfig
    {
        public bool DarkMode { get; set; }
        public bool HideLoyaltyButton { get; set; }
        public SailPlayAccount FirstSailPlayAccount { get; set; } = new SailPlayAccount();
    }

    public class SailPlayAccount
    {
        public string Server { get; set; } = "https://sailplay.net";
    }
}

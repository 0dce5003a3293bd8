/*
 * Loads the SailPlay plugin config through the remote configuration base and rewrites an http
 * server address of the first account to https, saving the change. Default values come from the
 * older config service, which is built in the constructor from the same terminal info, cache and
 * logger.
 */
using LazyCache;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Serilog;
using System;
using TerminalService.Sdk.Interfaces;

namespace Plugin.App.Services.SailPlay
{
    public sealed class SailPlayPluginConfigurationService : RemoteConfigurationService<SailPlayPluginConfig>
    {
        private readonly OldSailPlayPluginConfigurationService _oldConfigService;

        public SailPlayPluginConfigurationService(ITerminalService terminalService, GeneralTerminalInfo terminalInfo, IAppCache appCache, ILogger logger) : base(terminalService, terminalInfo, appCache, logger)
        {
            _oldConfigService = new OldSailPlayPluginConfigurationService(terminalInfo, appCache, logger);
        }

        protected override string BaseConfigFileName => "base.sailplay_plugin_config.json";
        protected override string ConfigFileName => "sailplay_plugin_config.json";

        public override SailPlayPluginConfig Load()
        {
            var config = base.Load();
            if (config.FirstSailPlayAccount.Server.TrimStart().StartsWith("http://"))
            {
                config.FirstSailPlayAccount.Server = config.FirstSailPlayAccount.Server.Replace("http://", "https://");
                Save(config);
            }
            return config;
        }

        protected override SailPlayPluginConfig GetDefaultConfig()
        {
            // Defaults come from whatever the older service currently holds.
            return _oldConfigService.Get();
        }
    }
}

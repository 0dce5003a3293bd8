/*
 * Lists the ways a window can be opened; quick check-in is the only one.
 */
namespace Plugin.App.Enums
{
    public enum OpenKind
    {
        QuickCheckin
    }
}

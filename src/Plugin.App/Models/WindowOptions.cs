/*
 * Tells a window how it is being opened; the loyalty dialog receives it.
 */
using Plugin.App.Enums;

namespace Plugin.App.Models
{
    public class WindowOptions
    {
        public OpenKind OpenKind { get; set; }
    }
}

using Xamarin.Forms;

namespace TelmeVia.CustomControl
{
    /// <summary>
    /// An entry that never opens the soft keyboard, for the dial pad's number (Android:
    /// SoftkeyboardDisabledEntryRenderer).
    /// </summary>
    public class SoftkeyboardDisabledEntry : Entry
    {
    }
}

using Xamarin.Forms;

namespace TelmeVia.Effects
{
    /// <summary>
    /// Removes the native underline of an entry, picker or search bar (Android: DroidNoUnderlineEffect).
    /// </summary>
    public class NoUnderlineEffect : RoutingEffect
    {
        public NoUnderlineEffect() : base("TelmeVia." + nameof(NoUnderlineEffect))
        {
        }
    }

    /// <summary>
    /// Aligns an entry's text by AlignType, "end" or "center" (Android: DroidTextAlignEffect).
    /// </summary>
    public class TextAlignEffect : RoutingEffect
    {
        public string AlignType { get; set; }

        public TextAlignEffect() : base("TelmeVia." + nameof(TextAlignEffect))
        {
        }
    }

    /// <summary>
    /// Removes the native border of a control; Android has no border to remove, so no platform
    /// effect answers it there.
    /// </summary>
    public class NoBorderEffect : RoutingEffect
    {
        public NoBorderEffect() : base("TelmeVia." + nameof(NoBorderEffect))
        {
        }
    }

    /// <summary>
    /// Clears a control's native padding (Android: DroidNoPaddingEffect).
    /// </summary>
    public class NoPaddingEffect : RoutingEffect
    {
        public NoPaddingEffect() : base("TelmeVia." + nameof(NoPaddingEffect))
        {
        }
    }
}

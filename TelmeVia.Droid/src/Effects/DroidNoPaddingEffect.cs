/*
 * Registers an Android effect under the shared NoPaddingEffect name in the TelmeVia resolution
 * group that sets a native control's padding to 5 pixels on top and zero on the other sides.
 */
using Android.Widget;
using TelmeVia.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("TelmeVia")]
[assembly: ExportEffect(typeof(TelmeVia.Droid.Effects.DroidNoPaddingEffect), nameof(TelmeVia.Effects.NoPaddingEffect))]
namespace TelmeVia.Droid.Effects
{
    public class DroidNoPaddingEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            // Without a native control there is nothing to pad, so the effect then does nothing.
            if (Control != null)
                Control.SetPadding(0, 5, 0, 0);
        }
        protected override void OnDetached()
        {
        }
    }
}

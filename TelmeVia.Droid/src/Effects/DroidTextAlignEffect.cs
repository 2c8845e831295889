/*
 * Aligns the text of an Android EditText using the AlignType of the TextAlignEffect attached to
 * the same Forms element. "end" maps to TextEnd and "center" to Center. Any other value, or any
 * control that is not an EditText, leaves the alignment unchanged.
 */
using System.Linq;
using TelmeVia.Effects;
using TelmeVia.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(DroidTextAlignEffect), "TextAlignEffect")]
namespace TelmeVia.Droid.Effects
{
    public class DroidTextAlignEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            if (Control != null)
            {
                // Reads the matching Forms effect for its AlignType; assumes it is attached,
                // otherwise alignEffect is null.
                var alignEffect = (TextAlignEffect)Element.Effects.FirstOrDefault(e => e is TextAlignEffect);
                if (Control is Android.Widget.EditText)
                {
                    var editText = Control as Android.Widget.EditText;

                    // This is a case-sensitive comparison, so "End" or "CENTER" match neither
                    // branch.
                    if (alignEffect.AlignType == "end")
                    {
                        editText.TextAlignment = Android.Views.TextAlignment.TextEnd;
                    }
                    else if (alignEffect.AlignType == "center")
                    {
                        editText.TextAlignment = Android.Views.TextAlignment.Center;
                    }
                }
            }
        }

        /// <summary>
        /// The alignment set in OnAttached is not reset when the effect is removed.
        /// </summary>
        protected override void OnDetached()
        {

        }
    }
}

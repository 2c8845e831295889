/*
 * Clears the native background of a Forms control when the effect attaches. For a SearchView it
 * finds the framework's inner magnifier icon, query text field and plate views by resource name.
 * It gives the text field the icon's height and clears the plate's background. Any other control
 * simply loses its own background.
 */
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TelmeVia.Droid.Effects;
using View = Android.Views.View;

[assembly: ExportEffect(typeof(DroidNoUnderlineEffect), "NoUnderlineEffect")]
namespace TelmeVia.Droid.Effects
{
    /// <summary>
    /// Android effect registered as "TelmeVia.NoUnderlineEffect"; strips the input background, or
    /// for a SearchView, restyles its inner parts.
    /// </summary>
    public class DroidNoUnderlineEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            if (Control != null)
            {
                if (Control is Android.Widget.SearchView)
                {
                    var view = Control as Android.Widget.SearchView;
                    // A fully qualified "android:id/..." name with null type and package resolves
                    // the platform's built-in id, not one from the app.
                    int search_mag_icon = view.Context.Resources.GetIdentifier("android:id/search_mag_icon", null, null);
                    Android.Widget.ImageView searchViewIcon = (Android.Widget.ImageView)view.FindViewById(search_mag_icon);
                    Android.Views.ViewGroup.LayoutParams iconLayoutParams = searchViewIcon.LayoutParameters;
                    int searchSrcTextId = view.Context.Resources.GetIdentifier("android:id/search_src_text", null, null);
                    Android.Widget.TextView searchTextView = (Android.Widget.TextView)view.FindViewById(searchSrcTextId);
                    Android.Views.ViewGroup.LayoutParams layoutParams = searchTextView.LayoutParameters;
                    // Copying the icon's height keeps the query text the same height as the
                    // magnifier icon; reassigning LayoutParameters afterwards makes the view pick
                    // up the change.
                    layoutParams.Height = iconLayoutParams.Height;
                    searchTextView.LayoutParameters= layoutParams;
                    searchTextView.TextSize= 15;//输入框的字体大小
                    int plate_id = view.Context.Resources.GetIdentifier("android:id/search_plate", null, null);
                    View plateview = view.FindViewById(plate_id);
                    // The plate is the container behind the query text, so clearing its background
                    // removes the field's drawn backdrop.
                    plateview.Background= null;
                }
                else
                {
                    Control.Background = null;
                }
            }
        }

        /// <summary>
        /// Nothing is restored here, so the cleared backgrounds and resized text stay after
        /// detaching.
        /// </summary>
        protected override void OnDetached()
        {

        }
    }
}

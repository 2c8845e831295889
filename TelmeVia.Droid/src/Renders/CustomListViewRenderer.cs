/*
 * Replaces the renderer for every ListView so that the native Android list draws no divider line
 * between rows.
 */
using Android.Content;
using TelmeVia.Droid.Renders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ListView), typeof(CustomListViewRenderer))]
namespace TelmeVia.Droid.Renders
{
    public class CustomListViewRenderer : ListViewRenderer
    {
        public CustomListViewRenderer(Android.Content.Context context)
            : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);

            // The native list exists only after base.OnElementChanged has run, so the divider is
            // cleared after that call.
            if (Control != null)
            {
                Control.Divider = null;
            }
        }
    }
}

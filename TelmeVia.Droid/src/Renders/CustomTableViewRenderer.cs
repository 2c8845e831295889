/*
 * Replaces the stock renderer for every TableView and, after the base renderer has set up the
 * native list, sets that list's divider height to zero so no row separators are drawn.
 */
using Android.Content;
using Android.Graphics.Drawables;
using TelmeVia.Droid.Renders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TableView), typeof(CustomTableViewRenderer))]
namespace TelmeVia.Droid.Renders
{
    public class CustomTableViewRenderer : TableViewRenderer
    {
        public CustomTableViewRenderer(Android.Content.Context context)
            : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
        {
            base.OnElementChanged(e);

            // The divider is only changed when the base call has left a native list in Control.
            if (Control != null)
            {
                var newDivider = Context.GetDrawable(Resource.Drawable.divider);

                // A zero divider height hides separators between table rows.
                Control.DividerHeight = 0;
            }
        }
    }
}

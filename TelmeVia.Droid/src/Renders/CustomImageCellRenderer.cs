/*
 * Renders every ImageCell with the default renderer and then replaces the cell view's background
 * with the bitmap_select image, scaled to 100 by 100 pixels and pinned to the right edge at the
 * vertical centre.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TelmeVia.Droid.Renders;

[assembly: ExportRenderer(typeof(ImageCell), typeof(CustomImageCellRenderer))]
namespace TelmeVia.Droid.Renders
{
    public class CustomImageCellRenderer : ImageCellRenderer
    {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            Android.Views.View cell = base.GetCellCore(item, convertView, parent, context);

            if (cell != null)
            {
                // The resource is decoded again each time a cell view is built, including when a
                // recycled convertView is passed in.
                Bitmap originalBitmap = BitmapFactory.DecodeResource(cell.Resources, Resource.Drawable.bitmap_select);

                // The filter flag is true, so the bitmap is scaled smoothly to exactly 100 by 100
                // pixels whatever its source size.
                BitmapDrawable drawable = new BitmapDrawable(cell.Resources, Bitmap.CreateScaledBitmap(originalBitmap, 100, 100, true));
                // With this gravity the bitmap keeps its own size instead of stretching across the
                // whole cell.
                drawable.Gravity = GravityFlags.CenterVertical | GravityFlags.Right;
                cell.SetBackground(drawable);
            }

            return cell;
        }
    }
}

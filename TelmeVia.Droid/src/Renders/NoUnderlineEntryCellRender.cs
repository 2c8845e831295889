using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using TelmeVia.Droid.Renders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(EntryCell), typeof(NoUnderlineEntryCellRender))]
namespace TelmeVia.Droid.Renders
{
    /// <summary>
    /// For every EntryCell, keeps the default cell view but gives its EditText a fully transparent
    /// background, so no underline is drawn beneath the text.
    /// </summary>
    public class NoUnderlineEntryCellRender : EntryCellRenderer
    {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            var cell = base.GetCellCore(item, convertView, parent, context) as EntryCellView;
            if (cell != null)
            {
                var editText = cell.EditText;
                // Alpha 0 makes the colour fully transparent, and replacing the background
                // drawable with it removes the underline.
                editText.SetBackgroundColor(Android.Graphics.Color.Argb(0, 0, 0, 0));
            }
            return cell;
        }
    }
}

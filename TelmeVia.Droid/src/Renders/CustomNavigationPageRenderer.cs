/*
 * For each NavigationPage, finds the AppCompat toolbar by the "toolbar" id resource, removes its
 * content insets, and centres every title text view that is added to the toolbar later. The
 * toolbar field is shared between attaching and detaching so the child-added handler can be
 * removed when the element changes.
 */
using TelmeVia.Droid.Renders;
using Android.Content;
using Android.Graphics.Drawables;
using AndroidX.AppCompat.Widget;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;
using Color = Xamarin.Forms.Color;

[assembly: ExportRenderer(typeof(NavigationPage), typeof(CustomNavigationPageRenderer))]
namespace TelmeVia.Droid.Renders
{
    public class CustomNavigationPageRenderer : NavigationPageRenderer
    {
        /// <summary>
        /// Holds the toolbar of the current element so that ToolbarChildAdded can be unsubscribed
        /// from the same instance later.
        /// </summary>
        Toolbar toolbar;

        public CustomNavigationPageRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                toolbar.ChildViewAdded -= ToolbarChildAdded;
            }
            if (e.NewElement != null)
            {
                // The id is looked up by name at run time from the app's own package resources.
                var attrString = Context.Resources.GetIdentifier("toolbar", "id", Context.PackageName);

                toolbar = FindViewById(attrString) as Toolbar;
                // Zero start and end insets let the title use the toolbar's full width.
                toolbar.SetContentInsetsRelative(0, 0);
                toolbar.ChildViewAdded += ToolbarChildAdded;
            }
        }

        void ToolbarChildAdded(object sender, ViewGroup.ChildViewAddedEventArgs e)
        {
            var textView = e.Child as AppCompatTextView;

            if (textView != null)
            {
                // Replacing the layout parameters with wrap-content size and CenterHorizontal
                // gravity places the title in the middle of the toolbar rather than after the
                // navigation icon.
                textView.LayoutParameters = new Toolbar.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, (int)GravityFlags.CenterHorizontal);
            }
        }
    }
}

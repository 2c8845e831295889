/*
 * After the base renderer builds a TabbedPage, searches its view tree depth first for the bottom
 * navigation menu, makes every tab show its label, and refreshes the menu when it already has
 * items.
 */
using Android.Content;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Internal;
using Android.Views;
using TelmeVia.Droid.Renders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(TabbedPage), typeof(CustomTabbedPageRenderer))]
namespace TelmeVia.Droid.Renders
{
    public class CustomTabbedPageRenderer : TabbedPageRenderer
    {
        public CustomTabbedPageRenderer(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);

            // An empty view tree has no menu view yet, so the search is skipped.
            if (ViewGroup != null && ViewGroup.ChildCount > 0)
            {
                var bottomNavigationMenuView =
                    FindChildOfType<BottomNavigationMenuView>(ViewGroup);

                if (bottomNavigationMenuView != null)
                {
                    // Labeled mode shows the text of every tab, not only the selected one.
                    bottomNavigationMenuView.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityLabeled;

                    if (bottomNavigationMenuView.ChildCount > 0)
                    {
                        // UpdateMenuView rebuilds the existing item views so that the new label
                        // mode also applies to tabs already created.
                        bottomNavigationMenuView.UpdateMenuView();
                    }
                }
            }
        }

        /// <summary>
        /// Pre-order depth-first search that returns the first view of type T in child order,
        /// checking each child before descending into it. It returns null for a null or empty
        /// group, or when no match is found.
        /// </summary>
        private T FindChildOfType<T>(Android.Views.ViewGroup viewGroup) where T : Android.Views.View
        {
            if (viewGroup == null || viewGroup.ChildCount == 0)
                return null;

            var childCount = viewGroup.ChildCount;

            for (var i = 0; i < childCount; i++)
            {
                var child = viewGroup.GetChildAt(i);

                if (child is T typedChild)
                    return typedChild;

                if (child is Android.Views.ViewGroup)
                {
                    var result = FindChildOfType<T>((Android.Views.ViewGroup)child);

                    if (result != null)
                        return result;
                }
            }

            return null;
        }
    }
}

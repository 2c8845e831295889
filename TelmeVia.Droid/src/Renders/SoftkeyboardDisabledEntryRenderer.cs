/*
 * Renders the SoftkeyboardDisabledEntry control with the stock entry renderer, then listens to the
 * element's property-changing events and hides the soft keyboard each time the focus state is
 * about to change. The subscription follows the renderer's element: on each element change the old
 * entry is unhooked and the new one hooked.
 */
using Android.Content;
using Android.Views.InputMethods;
using TelmeVia.Droid.Renders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TelmeVia.CustomControl.SoftkeyboardDisabledEntry), typeof(SoftkeyboardDisabledEntryRenderer))]
namespace TelmeVia.Droid.Renders
{
    public class SoftkeyboardDisabledEntryRenderer : EntryRenderer
    {
        public SoftkeyboardDisabledEntryRenderer (Context context): base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Unhooking the old entry keeps a reused renderer from reacting to focus changes of an
            // entry it no longer shows.
            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanging -= OnPropertyChanging;
            }
            if (e.NewElement != null)
            {
                e.NewElement.PropertyChanging += OnPropertyChanging;
            }
        }
      
        /// <summary>
        /// Hides the soft keyboard whenever the focus state is about to change, using the control's
        /// window token.
        /// </summary>
        private void OnPropertyChanging(object sender, PropertyChangingEventArgs propertyChangingEventArgs)
        {
            if (propertyChangingEventArgs.PropertyName == VisualElement.IsFocusedProperty.PropertyName)
            {
               
                var inputMethodManager =
                (InputMethodManager)Context.GetSystemService(Context.InputMethodService);

                // No hide flags are passed, and the token ties the request to the window holding
                // this control.
                inputMethodManager.HideSoftInputFromWindow(Control.WindowToken, 0);
            }
        }
    }
}

/*
 * Replaces the Picker renderer so that a tap on the native control opens an AlertDialog that lists
 * the picker's items. Choosing a row writes its index back to SelectedIndex, and IsFocused stays
 * true while the dialog is open. The current index is passed to AlertDialogListener through the
 * dialog list's Tag, and the listener scrolls to that row when the dialog is shown. Closing the
 * dialog in any way clears focus and discards the dialog.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TelmeVia.Droid.Renders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using DialogInterface = Android.Content.IDialogInterface;
using EventArgs = System.EventArgs;
using Picker = Xamarin.Forms.Picker;

[assembly: ExportRenderer(typeof(Picker), typeof(CustomPickerRenderer))]
namespace TelmeVia.Droid.Renders
{
    public class CustomPickerRenderer : Xamarin.Forms.Platform.Android.AppCompat.PickerRenderer
    {
        /// <summary>
        /// Not null while a dialog is open, so another tap does nothing until that dialog is
        /// dismissed.
        /// </summary>
        AlertDialog _dialog;
        public CustomPickerRenderer(Context context) : base(context)
        {

        }


        IElementController ElementController => Element;

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            // The handler is attached only when a new element arrives at a renderer that had no
            // previous element, so Click is subscribed once.
            if (e.NewElement == null || e.OldElement != null)
            {
                return;
            }
            Control.Click += Control_Click;

        }

        protected override void Dispose(bool disposing)
        {
            Control.Click -= Control_Click;
            base.Dispose(disposing);
        }

        void Control_Click(object sender, EventArgs e)
        {
            var model = Element;
            // A fresh dialog is built on each open, so it shows the title and items as they are at
            // that moment.
            if (_dialog == null)
            {
                using (var builder = new AlertDialog.Builder(Context))
                {
                    builder.SetTitle(model.Title ?? "");

                    String[] items = model.Items.ToArray();

                    // args.Which is the position of the tapped row, which is also its index in
                    // Items.
                    builder.SetItems(items, (s, args) => {
                        ((IElementController)model).SetValueFromRenderer(Picker.SelectedIndexProperty, args.Which);
                    });


                    // The cancel button has an empty handler; focus is cleared by the dismiss
                    // handler below.
                    builder.SetNegativeButton(global::Android.Resource.String.Cancel, (o, args) => { }
                    );

                    
                    ((IElementController)Element).SetValueFromRenderer(Xamarin.Forms.VisualElement.IsFocusedPropertyKey, true);
                    _dialog = builder.Create();
                    // Single choice mode makes the list treat one row at a time as chosen.
                    _dialog.ListView.ChoiceMode = Android.Widget.ChoiceMode.Single;
                    _dialog.SetOnShowListener(AlertDialogListener.Instance);
                }

                _dialog.SetCanceledOnTouchOutside(true);

                // Runs on any dismissal (selection, cancel or outside tap), resets IsFocused, and
                // nulls the field so the next tap builds a new dialog.
                _dialog.DismissEvent += (s, args) =>
                {
                    ((IElementController)Element)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    _dialog.Dispose();
                    _dialog = null;
                };
                // The tag carries the current index to the show listener; a negative index,
                // meaning nothing is selected, makes the listener skip the scroll.
                _dialog.ListView.Tag = model.SelectedIndex;
                _dialog.Show();
            }
        }
    }

    internal class AlertDialogListener : Java.Lang.Object, IDialogInterfaceOnShowListener
    {
        /// <summary>
        /// The listener keeps no state, so a single shared instance serves every dialog.
        /// </summary>
        public static readonly AlertDialogListener Instance = new AlertDialogListener();

        public void OnShow(IDialogInterface dialog)
        {
            var alertDialog = dialog as AlertDialog;
            if (alertDialog.ListView?.Tag == null) return;
            var selectPos = (int)alertDialog.ListView.Tag;
            if (selectPos < 0) return;
            // Scrolls the list so that the selected row is brought into view.
            alertDialog.ListView.SetSelection(selectPos);
            // Sets the list's selector from the colorAccent resource.
            alertDialog.ListView.SetSelector(Resource.Color.colorAccent);
        }

        /// <summary>
        /// Returns the row view at an adapter position: the on-screen child if that row is visible,
        /// else a new view from the adapter. For example, if the first visible position is 3 and
        /// there are 5 children, positions 3 to 7 are visible, and position 5 maps to child index
        /// 2.
        /// </summary>
        Android.Views.View getViewByPosition(int pos, Android.Widget.ListView listView)
        {
            int firstListItemPosition = listView.FirstVisiblePosition;
            int lastListItemPosition = firstListItemPosition + listView.ChildCount - 1;

            if (pos < firstListItemPosition || pos > lastListItemPosition)
            {
                return listView.Adapter.GetView(pos, null, listView);
            }
            else
            {
                int childIndex = pos - firstListItemPosition;
                return listView.GetChildAt(childIndex);
            }
        }

    }
}

/*
 * Shows a message as an Android toast from the application context, with a long or a short display
 * time.
 */
using Android.App;
using Android.Widget;
using TelmeVia.Services;

namespace TelmeVia.Droid.Services
{
    public class ToastService : IToastService
    {
        public void LongToast(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Long).Show();
        }

        public void ShortToast(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Short).Show();
        }
    }
}

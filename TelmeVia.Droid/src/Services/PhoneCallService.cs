/*
 * Places a phone call straight away with an ACTION_CALL intent instead of only opening the dialer.
 */
using Android.App;
using Android.Content;
using Android.Net;
using TelmeVia.Services;

namespace TelmeVia.Droid.Services
{
    public class PhoneCallService : IPhoneCallService
    {
        public void MakeQuickCall(string phoneNumber)
        {
            // The number is put into the tel: URI exactly as given.
            var uri = Uri.Parse($"tel:{phoneNumber}");
            var intent = new Intent(Intent.ActionCall, uri);
            // NewTask is needed because the activity is started from the application context
            // rather than from an activity.
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}

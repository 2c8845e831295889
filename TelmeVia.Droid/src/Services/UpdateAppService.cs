/*
 * Opens the given URL with an ACTION_VIEW intent, so the system picks an app that can handle it.
 */
using Android.App;
using Android.Content;
using Android.Net;
using TelmeVia.Services;

namespace TelmeVia.Droid.Services
{
    public class UpdateAppService : IUpdateAppService
    {
        public void UpdateApp(string url)
        {
            Intent intent = new Intent(Intent.ActionView);
            intent.SetData(Uri.Parse(url));
            // NewTask is needed because the activity is started from the application context.
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}

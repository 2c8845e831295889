/*
 * Returns the ANDROID_ID secure setting as the device id, read through the application context so
 * no activity is needed.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Provider;
using TelmeVia.Services;
using Java.Lang;

namespace TelmeVia.Droid.Services
{
    public class DeviceService : IDeviceService
    {
        public string GetDeviceId()
        {
            return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }
    }
}

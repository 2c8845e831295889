using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace TelmeVia.Helpers
{
    /// <summary>
    /// The app's saved settings (the phone's preferences), each a string kept through Plugin.Settings.
    /// </summary>
    public static class SettingsHelper
    {
        static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// JSON of the signed-in user's PersonalData; "" when nobody is signed in.
        /// </summary>
        public static string PersonalData
        {
            get => AppSettings.GetValueOrDefault(nameof(PersonalData), "");
            set => AppSettings.AddOrUpdateValue(nameof(PersonalData), value);
        }

        public static string Token
        {
            get => AppSettings.GetValueOrDefault(nameof(Token), "");
            set => AppSettings.AddOrUpdateValue(nameof(Token), value);
        }

        /// <summary>
        /// "1" calls through the call centre, "2" dials directly.
        /// </summary>
        public static string CallSetting
        {
            get => AppSettings.GetValueOrDefault(nameof(CallSetting), "");
            set => AppSettings.AddOrUpdateValue(nameof(CallSetting), value);
        }

        public static string ScreenSize
        {
            get => AppSettings.GetValueOrDefault(nameof(ScreenSize), "");
            set => AppSettings.AddOrUpdateValue(nameof(ScreenSize), value);
        }

        /// <summary>
        /// The code sent with every log-in.
        /// </summary>
        public static string Code => AppSettings.GetValueOrDefault(nameof(Code), "");

        /// <summary>
        /// The backend server's address, ending in "/".
        /// </summary>
        public static string UrlBase
        {
            get => AppSettings.GetValueOrDefault(nameof(UrlBase), "http://127.0.0.1:5000/");
            set => AppSettings.AddOrUpdateValue(nameof(UrlBase), value);
        }

        /// <summary>
        /// The call centre's part of the same server.
        /// </summary>
        public static string CallCenterApi => AppSettings.GetValueOrDefault(nameof(CallCenterApi), UrlBase + "CallWeb/");

        /// <summary>
        /// Where the installable APK is published.
        /// </summary>
        public static string UpdateAppUrl => AppSettings.GetValueOrDefault(nameof(UpdateAppUrl), UrlBase);
    }
}

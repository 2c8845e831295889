using System;
using System.Threading.Tasks;
using TelmeVia.Services;
using TelmeVia.Utilities.Enum;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelmeVia.Helpers
{
    public static class CommonHelper
    {
        public static void ShortToast(string message)
        {
            DependencyService.Get<IToastService>().ShortToast(message);
        }

        public static bool CheckHasNetwork()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        /// <summary>
        /// Tells the user that the request failed and sends the exception to the server's log.
        /// </summary>
        public static async Task HandleException(Exception exception)
        {
            ShortToast("网络请求失败，请稍后再试");
            await ApiService.AddLog(exception);
        }

        /// <summary>
        /// Forgets the signed-in user and shows the log-in page.
        /// </summary>
        public static void ClearSessionInfo()
        {
            SettingsHelper.PersonalData = "";
            SettingsHelper.Token = "";
            Application.Current.Properties.Remove("personData");
            Application.Current.Properties.Remove("token");
            Application.Current.MainPage = new NavigationPage(new LoginPage()) { BarBackgroundColor = Color.FromHex(ColorEnum.BarBackgroundColor) };
        }
    }
}

/*
 * Base page that, as each instance is built, reads the saved personal data (deserialized from JSON
 * in settings) and the token, and holds paging defaults and the screen height. When the page
 * appears it shows a short toast if there is no internet access. When it disappears it hides any
 * loading dialog.
 */
using Xamarin.Forms;
using Newtonsoft.Json;
using TelmeVia.Model;
using Xamarin.Essentials;
using Acr.UserDialogs;
using TelmeVia.Helpers;
using TelmeVia.Services;

namespace TelmeVia.CustomControl
{
    public class BaseContentPage : ContentPage
    {
        public PersonalData PersonalData = JsonConvert.DeserializeObject<PersonalData>(SettingsHelper.PersonalData);
        public string Token = SettingsHelper.Token;
		public int Total;
        public int PageSize = 12;
        public int pageIndex = 1;
        /// <summary>
        /// Height is in pixels, so dividing by density gives device-independent units, e.g. 2400 /
        /// 3 = 800.
        /// </summary>
        public double screenHeight = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;

        public BaseContentPage()
        {
            
        }

        protected override void OnAppearing()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet) 
            {
                DependencyService.Get<IToastService>().ShortToast("当前网络不可用，请稍后再试");
            }
            base.OnAppearing();
            
        }

        protected override void OnDisappearing()
        {
            // Hiding the loading dialog here stops a spinner shown by this page from staying over
            // the next page.
            UserDialogs.Instance.HideLoading();
            base.OnDisappearing();
        }

    }
}

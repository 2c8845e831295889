/*
 * Prepares the Android host in a set order: first the tab and toolbar layouts, then the base
 * activity, then each library that needs this activity, then the phone's services, and finally the
 * shared App. Android's permission answers are handed on to both permission libraries and to the
 * base class.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using TelmeVia.Droid.Services;
using TelmeVia.Services;
using Xamarin.Forms;

namespace TelmeVia.Droid
{
    /// <summary>
    /// The Android start: initialises Xamarin.Forms, Xamarin.Essentials and the plugins that need the
    /// activity, registers the phone's services and loads the shared App.
    /// </summary>
    [Activity(Label = "销售加", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Both layouts are chosen before base.OnCreate, which builds the bars from them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            // Essentials gets the activity and its saved state here, before anything calls into
            // it.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);
            UserDialogs.Init(this);
            Forms.Init(this, savedInstanceState);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            AiForms.Effects.Droid.Effects.Init();

            // These are registered before LoadApplication so that code the App runs, such as
            // CommonHelper.ShortToast, finds an implementation when it calls
            // DependencyService.Get.
            DependencyService.Register<IToastService, ToastService>();
            DependencyService.Register<IDeviceService, DeviceService>();
            DependencyService.Register<IPhoneCallService, PhoneCallService>();
            DependencyService.Register<IUpdateAppService, UpdateAppService>();
            DependencyService.Register<IUserContactsService, UserContactsService>();
            DependencyService.Register<IProxyInfoProvider, ProxyInfoProvider>();

            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Passing the result to both libraries lets a request made through either one
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}

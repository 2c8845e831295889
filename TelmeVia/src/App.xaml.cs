/*
 * Chooses the start page from the login data saved in settings, then on start and on resume checks
 * the network and verifies the stored token with the server, clearing the local session when the
 * server rejects it. OnStart also opens one SignalR hub connection, kept in a field, and listens
 * for "ClearSession" messages that sign this user out when they come from another device. OnResume
 * uses the isExistAlert flag so overlapping resumes don't run the checks twice, and on Android it
 * offers an update when the server's version string differs from the installed one. Exceptions in
 * the server calls are sent to ApiService.AddLog instead of escaping the async void handlers.
 */
using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.Services;
using TelmeVia.Utilities.Enum;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia
{
    public partial class App : Application
    {
        /// <summary>
        /// True while OnResume runs its checks, so a resume that arrives during an awaited call
        /// returns at once; every exit path of OnResume sets it back to false.
        /// </summary>
        bool isExistAlert = false;
        /// <summary>
        /// Created only on the first OnStart that has network; later starts reuse it, so the
        /// ClearSession handler is never registered twice.
        /// </summary>
        HubConnection connection;
        IHubProxy rhub;
        public App()
        {
            InitializeComponent();
            // Height in device-independent units, e.g. 1920 pixels at density 3.0 gives "640".
            SettingsHelper.ScreenSize = (DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density).ToString();
            // Both values must be present to count as logged in; if either is missing the user
            // gets the login page.
            if (string.IsNullOrEmpty(SettingsHelper.PersonalData) || string.IsNullOrEmpty(SettingsHelper.Token))
            {
                MainPage = new NavigationPage(new LoginPage()) { BarBackgroundColor = Color.FromHex(ColorEnum.BarBackgroundColor) };
            }
            else
            {
                PersonalData personalData = JsonConvert.DeserializeObject<PersonalData>(SettingsHelper.PersonalData);
                // Properties.Add throws on an existing key, so an existing entry is overwritten
                // instead.
                if (Current.Properties.ContainsKey("personData"))
                {
                    Current.Properties["personData"] = personalData;
                }
                else
                {
                    Current.Properties.Add("personData", personalData);
                }
                if (Current.Properties.ContainsKey("token"))
                {
                    Current.Properties["token"] = SettingsHelper.Token;
                }
                else
                {
                    Current.Properties.Add("token", SettingsHelper.Token);
                }
                MainPage = new NavigationPage(new MainPage()) { BarBackgroundColor = Color.FromHex(ColorEnum.BarBackgroundColor) };
            }
            // Sets the default only when no value is stored, so an existing setting is kept.
            if (string.IsNullOrEmpty(SettingsHelper.CallSetting))
            {
                SettingsHelper.CallSetting = "1";
            }
        }

        protected override async void OnStart()
        {
            // Handle when your app starts
            NetworkAccess accessType = Connectivity.NetworkAccess;
            var profiles = Connectivity.ConnectionProfiles;
            // Without internet it returns before any hub connection or token check is attempted.
            if (accessType != NetworkAccess.Internet)
            {
                DependencyService.Get<IToastService>().ShortToast("当前网络不可用，请稍后再试");
                return;
            }
            try
            {
                // Captured by the hub handler below and also compared with the device id the
                // server holds for the user.
                var deviceId = DependencyService.Get<IDeviceService>().GetDeviceId();
                if (connection == null)
                {
                    connection = new HubConnection(SettingsHelper.UrlBase);
                    rhub = connection.CreateHubProxy("AppHub");
                    await connection.Start();
                    // The handler reads the saved login at the time a message arrives, since the
                    // user may have logged out after registration; x is compared with this
                    // device's id and y with the user id, so the alert shows only when the message
                    // names this user and came from a different device. It runs on the main thread
                    // because DisplayAlert touches the UI.
                    rhub.On<string, string>("ClearSession", (x, y) =>
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            if (!string.IsNullOrEmpty(SettingsHelper.PersonalData) && !string.IsNullOrEmpty(SettingsHelper.Token))
                            {
                                PersonalData personalData = JsonConvert.DeserializeObject<PersonalData>(SettingsHelper.PersonalData);
                                if (y == personalData.UserId.ToString() && x != deviceId)
                                {
                                    await MainPage.DisplayAlert("提示", "您的账号已在另一台设备登录或登录位置信息异常，请重新登陆", "确定");
                                    CommonHelper.ClearSessionInfo();
                                }
                            }
                        });
                    });
                }
                if (!string.IsNullOrEmpty(SettingsHelper.PersonalData) && !string.IsNullOrEmpty(SettingsHelper.Token))
                {
                    var personalData = JsonConvert.DeserializeObject<PersonalData>(SettingsHelper.PersonalData);
                    var token = SettingsHelper.Token;
                    var responseData = await ApiService.VerifyTokenExperie(personalData, token);
                    // An expired-token code logs out on the server and clears the local session;
                    // any other failure does the same unless its message contains the marked
                    // phrase, in which case the session is kept.
                    if (responseData.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        await ApiService.LoginOut(token);
                        CommonHelper.ClearSessionInfo();
                        isExistAlert = false;
                        return;
                    }
                    else if (!responseData.IsSuccess && !responseData.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast(responseData.Message);
                        await ApiService.LoginOut(token);
                        CommonHelper.ClearSessionInfo();
                        isExistAlert = false;
                        return;
                    }
                    // Reached only when the token passed; a null device id from the server means
                    // no comparison is made.
                    var userInfo = await ApiService.GetUserInfo(personalData, token);
                    var serverDeviceId = userInfo.Data.DeviceId;
                    if (serverDeviceId != null && deviceId != serverDeviceId)
                    {
                        await MainPage.DisplayAlert("提示", "您的账号已在另一台设备登录或登录位置信息异常，请重新登陆", "确定");
                        CommonHelper.ClearSessionInfo();
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers the hub start and every API call above; the network check before the try
                // is not covered.
                await ApiService.AddLog(ex);
            }
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override async void OnResume()
        {
            if (!isExistAlert)
            {
                isExistAlert = true;
                // Handle when your app resumes
                try
                {
                    NetworkAccess accessType = Connectivity.NetworkAccess;
                    var profiles = Connectivity.ConnectionProfiles;
                    if (accessType != NetworkAccess.Internet)
                    {
                        DependencyService.Get<IToastService>().ShortToast("当前网络不可用，请稍后再试");
                        isExistAlert = false;
                        return;
                    }
                    // The version check has its own try, so a failure there is logged and token
                    // verification below still runs.
                    if (Device.RuntimePlatform == "Android")
                    {
                        try
                        {
                            var version = await ApiService.GetLatestVersion();
                            var appVersion = AppInfo.VersionString;
                            // Plain string inequality, so any difference, e.g. "1.2.0" against
                            // "1.2.1", in either direction prompts an update.
                            if (version != appVersion)
                            {
                                if (await MainPage.DisplayAlert("提示", "存在新版本是否更新?", "确定", "取消"))
                                {
                                    DependencyService.Get<IUpdateAppService>().UpdateApp(SettingsHelper.UpdateAppUrl + @"APK/SalePlus.apk");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            await ApiService.AddLog(ex);
                        }
                    }
                    // Same token rules as OnStart, but with no device id comparison, and here the
                    // logout runs before the toast.
                    if (!string.IsNullOrEmpty(SettingsHelper.PersonalData) && !string.IsNullOrEmpty(SettingsHelper.Token))
                    {
                        var personalData = JsonConvert.DeserializeObject<PersonalData>(SettingsHelper.PersonalData);
                        var token = SettingsHelper.Token;
                        var responseData = await ApiService.VerifyTokenExperie(personalData, token);
                        if (responseData.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            await ApiService.LoginOut(token);
                            CommonHelper.ClearSessionInfo();
                            isExistAlert = false;
                            return;
                        }
                        else if (!responseData.IsSuccess && !responseData.Message.Contains("出现错误"))
                        {
                            await ApiService.LoginOut(token);
                            CommonHelper.ClearSessionInfo();
                            CommonHelper.ShortToast(responseData.Message);
                            isExistAlert = false;
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    await ApiService.AddLog(ex);
                }
                // Reached after success or a caught exception, so the next resume runs the checks
                // again.
                isExistAlert = false;
            }
        }
    }
}

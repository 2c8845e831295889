/*
 * Builds a login screen in code. A user signs in either with a mobile number and an SMS code, or
 * with a company name, an account and a password. The constructor creates every view, wires the
 * tap and click handlers, and then places the views in a grid laid over a logo inside a scrolling
 * relative layout. The mode toggle rewrites the captions and shows or hides the company row. The
 * login handler reads the mode back from the number caption's text, so the two must stay in step.
 * A successful login stores the user data and token, swaps the app's main page, then registers the
 * device and asks a SignalR hub to clear its session.
 */
using AiForms.Effects;
using System;
using TelmeVia.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.Services;
using TelmeVia.Utilities.Enum;
using Xamarin.Forms.PlatformConfiguration;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Microsoft.AspNet.SignalR.Client;

namespace TelmeVia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Time of the last login tap that got past the debounce check. It is null until the first
        /// tap, then used to drop taps that come less than a second later.
        /// </summary>
        private DateTime? lastClickTime;

        public LoginPage()
        {
            // The two empty labels on either side take the start and end space with expand
            // options, which pushes the title label into the centre of the navigation bar.
            var title = new Label { Text = "", HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center };
            var titleLabel = new Label { Text = "销售加", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontSize = ViewSizeEnum.BarTitleFontSize, TextColor = Color.White };
            var rightTitle = new Label { Text = "", HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center };
            NavigationPage.SetTitleView(this, new StackLayout {
                Children = { title, titleLabel, rightTitle }, Orientation = StackOrientation.Horizontal
            });
            // Rows 0 (0.3 star) and 8 (0.2 star) share the height left over after the seven auto
            // rows, so the form sits below the logo drawn at the top of the container. Columns 0
            // and 4 are fixed 20-unit margins, captions go in column 1, and inputs span columns 2
            // and 3.
            var grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(0.3,GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1,GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1,GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1,GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1,GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1,GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1,GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1,GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(0.2,GridUnitType.Star) },
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute)},
                    new ColumnDefinition { Width = new GridLength(0.2,GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.3,GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.3,GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute)}
                },
                RowSpacing = 0
            };
            // The company caption, the company entry and the separator under them start hidden
            // because the page opens in mobile-number mode; the mode toggle shows them.
            var firstSplit = new BoxView { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, Color = Color.FromHex(ColorEnum.SeparatorColor), IsVisible = false };
            var companyLabel = new Label { Text = "公司名", FontSize = 18, VerticalOptions = LayoutOptions.Center, IsVisible = false };
            var nameLabel = new Label { Text = "手机号", FontSize = 18, VerticalOptions = LayoutOptions.Center };
            var passwordLabel = new Label { Text = "验证码", FontSize = 18, VerticalOptions = LayoutOptions.Center };
            var companyUserEntry = new Entry { Placeholder = "请输入公司登录名", ClearButtonVisibility = ClearButtonVisibility.WhileEditing, IsVisible = false };
            var nameEntry = new Entry { Placeholder = "请输入手机号", ClearButtonVisibility = ClearButtonVisibility.WhileEditing };
            var passwordEntry = new Entry { Placeholder = "请输入验证码", ClearButtonVisibility = ClearButtonVisibility.WhileEditing, HorizontalOptions = LayoutOptions.FillAndExpand };
            var verifyLabel = new Label { Text = "获取验证码", HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, 
                Padding = new Thickness(5,5,5,5), TextColor = Color.FromHex("#0099FF"), BackgroundColor = Color.FromHex("#E1E1E1"), 
                FontSize=16, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The code entry and the request-code label share one horizontal row, so the label can
            // be removed in account mode and appended again in mobile mode.
            StackLayout stackLayoutPassword = new StackLayout() { Orientation = StackOrientation.Horizontal };
            stackLayoutPassword.Children.Add(passwordEntry);
            stackLayoutPassword.Children.Add(verifyLabel);
            var verifyCodeGesture = new TapGestureRecognizer();
            verifyCodeGesture.Tapped += async (sender, args) =>
            {
                // Only the length is checked: any text of exactly 11 characters passes, digits or
                // not.
                if (string.IsNullOrEmpty(nameEntry.Text)|| nameEntry.Text.Length != 11)
                {
                    CommonHelper.ShortToast("请填写正确的手机号码");
                    return;
                }
                BaseResponseModel<string> responseData = null;
                try
                {
                    // With no network the request is never sent and no countdown starts.
                    if (!CommonHelper.CheckHasNetwork())
                    {
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }
                    else
                    {
                        responseData = await ApiService.SendVerifySMS(nameEntry.Text);
                    }
                }
                catch (Exception ex)
                {
                    // On an exception the response stays null, so returning here keeps the code
                    // below from dereferencing it.
                    await CommonHelper.HandleException(ex);
                    return;
                }

                // The server's message is shown whether or not the send succeeded; only a success
                // starts the cooldown.
                CommonHelper.ShortToast(responseData.Message);
                if (responseData.IsSuccess)
                {
                    // sender is the view the recognizer is attached to, the request-code label, so
                    // the countdown updates that label directly.
                    var control = (Label)sender;
                    control.IsEnabled = false;
                    control.BackgroundColor = Color.FromHex("#00E1E1E1");
                    // The label shows 60 at once, and each one-second tick lowers the count, so
                    // the text runs 59, 58 … 1. The tick that reaches 0 restores the original
                    // text, padding, grey background and enabled state, then returns false to stop
                    // the timer after about 60 seconds.
                    var timerCount = 60;
                    
                    control.Text = $"{timerCount}秒后...";
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        timerCount--;
                        if (timerCount == 0)
                        {
                            control.IsEnabled = true;
                            control.Text = "获取验证码";
                            control.Padding = new Thickness(5, 5, 5, 5);
                            control.BackgroundColor = Color.FromHex("#E1E1E1");
                            return false;
                        }
                        else
                        {
                            control.Text = $"{timerCount}秒后...";
                            return true;
                        }
                    });
                }
            };
            verifyLabel.GestureRecognizers.Add(verifyCodeGesture);
            var loginType = new Label { Text = "用账号登录", FontSize = 17, TextColor = Color.FromHex("#999999"), Margin = new Thickness(0, 20, 0, 20) };
            var loginTypeGesture = new TapGestureRecognizer();
            loginTypeGesture.Tapped += (sender, args) =>
            {
                var control = (Label)sender;
                // The current mode is read from the toggle's own caption. While it offers account
                // login the page is in mobile mode and switches to account mode; otherwise it
                // switches back.
                if (control.Text == "用账号登录")
                {
                    nameLabel.Text = "账号";
                    passwordLabel.Text = "密码";
                    nameEntry.Placeholder = "请输入账号";
                    // Both entries are cleared on every switch, so a phone number or code never
                    // carries over as an account or password, or the other way round.
                    nameEntry.Text = string.Empty;
                    passwordEntry.Placeholder = "请输入密码";
                    passwordEntry.Text = string.Empty;
                    passwordEntry.IsPassword = true;
                    companyLabel.IsVisible = true;
                    companyUserEntry.IsVisible = true;
                    firstSplit.IsVisible = true;
                    // Removing the label leaves the entry alone in the row; because the label was
                    // last, adding it back in the other branch restores the original order.
                    stackLayoutPassword.Children.Remove(verifyLabel);
                    control.Text = "用手机号登录";
                }
                else
                {
                    nameLabel.Text = "手机号";
                    passwordLabel.Text = "验证码";
                    nameEntry.Placeholder = "请输入手机号";
                    nameEntry.Text = string.Empty;
                    passwordEntry.Placeholder = "请输入验证码";
                    passwordEntry.Text = string.Empty;
                    passwordEntry.IsPassword = false;
                    companyLabel.IsVisible = false;
                    companyUserEntry.IsVisible = false;
                    firstSplit.IsVisible = false;
                    stackLayoutPassword.Children.Add(verifyLabel);
                    control.Text = "用账号登录";
                }
            };
            loginType.GestureRecognizers.Add(loginTypeGesture);
            var loginButton = new Button { Text = "登录", BackgroundColor = Color.FromHex("#0099FF"), TextColor = Color.White, FontSize = 20 };
            FormatEntry(companyUserEntry);
            FormatEntry(nameEntry);
            FormatEntry(passwordEntry);
            Border.SetOn(loginButton, true);
            Border.SetRadius(loginButton,5);

            #region 登录提交数据
            loginButton.Clicked += async (sender, args) =>
            {
                // A tap less than 1000 ms after the last accepted one is ignored. The timestamp is
                // updated before validation, so a tap that fails validation still blocks another
                // tap within the next second.
                if (lastClickTime != null)
                {
                    if (DateTime.Now.Subtract(lastClickTime.Value).TotalMilliseconds < 1000)
                    {
                        return;
                    }
                }
                lastClickTime = DateTime.Now;
                var name = nameEntry.Text;
                var password = passwordEntry.Text;
                var companyUser = companyUserEntry.Text;
                // The mode is read back from the number caption, which the toggle sets to exactly
                // this text in mobile mode; changing either string alone would send every login as
                // an account login.
                var isMobile = nameLabel.Text == "手机号";
                // Checks run company name (account mode only), then name, then password, and stop
                // at the first empty one with a mode-specific message.
                if (!isMobile && string.IsNullOrEmpty(companyUser))
                {
                    CommonHelper.ShortToast("公司登录名不能为空");
                    return;
                }
                if (string.IsNullOrEmpty(name))
                {
                    CommonHelper.ShortToast(isMobile ? "手机号不能为空" : "账号不能为空");
                    return;
                }
                if (string.IsNullOrEmpty(password))
                {
                    CommonHelper.ShortToast(isMobile ? "验证码不能为空" : "密码不能为空");
                    return;
                }
                // The loading mask is hidden on every exit below: no network, exception, failed
                // response, and after the post-login work on success.
                UserDialogs.Instance.ShowLoading("", MaskType.Black);
                BaseResponseModel<PersonalData> responseData = null;
                try {
                    if (CommonHelper.CheckHasNetwork())
                    {
                        // The last argument is "0" in mobile mode and "1" in account mode.
                        responseData = await ApiService.Login(companyUser, name, password, isMobile?"0":"1");
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }
                    
                } catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    await CommonHelper.HandleException(ex); 
                    return;
                }
                if (responseData.IsSuccess)
                {
                    var personalData = responseData.Data;
                    // The user data is kept twice: serialized to JSON in the settings helper, and
                    // as the live object in the application properties alongside the token.
                    SettingsHelper.PersonalData = JsonConvert.SerializeObject(personalData);
                    SettingsHelper.Token = responseData.Data.Token;
                    // Dictionary Add throws if the key already exists; every way back to this
                    // page clears the session with both keys, so a later log-in adds them again.
                    Application.Current.Properties.Add("personData", personalData);
                    Application.Current.Properties.Add("token", responseData.Data.Token);
                    // The main page is replaced before device registration, so the main screen is
                    // already shown while the calls below run under the loading mask.
                    Application.Current.MainPage = new NavigationPage(new MainPage())
                    {
                        BarBackgroundColor = Color.FromHex(ColorEnum.BarBackgroundColor),
                    };
                    var deviceId = DependencyService.Get<IDeviceService>().GetDeviceId();
                    // Failures in device registration or the hub call are only logged; the login
                    // itself stands.
                    try
                    {
                        await ApiService.UpdateDeviceId(personalData, deviceId, responseData.Data.Token);
                        // A new hub connection to the base URL is opened for this call, and
                        // ClearSession is invoked with this device's id and the user's id.
                        Microsoft.AspNet.SignalR.Client.HubConnection connection = new Microsoft.AspNet.SignalR.Client.HubConnection(SettingsHelper.UrlBase);
                        IHubProxy rhub = connection.CreateHubProxy("AppHub"); //Hub的名称，用于与Hub绑定
                        await connection.Start();
                        await rhub.Invoke("ClearSession", deviceId, personalData.UserId);
                    }
                    catch (Exception ex)
                    {
                        await ApiService.AddLog(ex);
                    }
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    // A rejected login shows the server's message and leaves the entered text in
                    // place.
                    CommonHelper.ShortToast(responseData.Message);
                }
            };
            #endregion
        // The logo is placed by proportions of the container: on a 400 by 800 container it sits at
        // x 80, y 80, and is 240 wide and about 133 high. The grid is added afterwards with no x
        // or y constraint, so it starts at the origin, fills the container and is drawn over the
        // logo, with its top star row leaving the space.
        var container = new RelativeLayout();
            container.Children.Add(new StackLayout
            {
                Children = { new Image { Source = ImageSource.FromFile("logintop.png"), 
                    Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.FillAndExpand ,
                    VerticalOptions = LayoutOptions.FillAndExpand }
                }
            }, Constraint.RelativeToParent((parent) =>parent.Width*2/10 ), Constraint.RelativeToParent((parent) => parent.Height*1/10),
            Constraint.RelativeToParent((parent) => parent.Width*3/5 ), Constraint.RelativeToParent((parent) => parent.Height*1/6 )
            );
            // Grid.Children.Add takes left, right, top and bottom, with right and bottom
            // exclusive, so (2, 4, 1, 2) spans columns 2 and 3 of row 1.
            grid.Children.Add(companyLabel, 1, 2, 1, 2);
            grid.Children.Add(companyUserEntry, 2, 4, 1, 2);
            grid.Children.Add(firstSplit, 1, 4, 2, 3);
            grid.Children.Add(nameLabel, 1, 2, 3, 4);
            grid.Children.Add(nameEntry, 2, 4, 3, 4);
            grid.Children.Add(new BoxView { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, Color = Color.FromHex(ColorEnum.SeparatorColor) }, 1, 4, 4, 5);
            grid.Children.Add(passwordLabel, 1, 2, 5, 6);
            grid.Children.Add(stackLayoutPassword, 2, 4, 5, 6);
            grid.Children.Add(loginType, 1, 4, 6, 7);
            grid.Children.Add(loginButton, 1, 4, 7, 8);
            container.Children.Add(grid, null, null, Constraint.RelativeToParent((parent) => parent.Width),Constraint.RelativeToParent((parent) => parent.Height));
            // Wrapping the container in a ScrollView lets the content scroll when it is taller
            // than the page.
            this.Content = new ScrollView { Content = container };
            InitializeComponent();
        }

        /// <summary>
        /// Applies the shared look to each entry: the NoUnderlineEffect, font size 18 to match the
        /// captions, an AiForms border and a 60-unit height request.
        /// </summary>
        private void FormatEntry(Entry entry)
        {
            entry.Effects.Add(new NoUnderlineEffect());
            entry.FontSize = 18;
            Border.SetOn(entry, true);
            entry.HeightRequest = 60;
        }
    }
}

/*
 * Builds an account-settings screen in code with two tappable rows: one shows the bound mobile
 * number and opens BindNumberPage, and the other opens ChangePasswordPage. The number row stays
 * current through a MessagingCenter subscription on "BindNumber". When BindNumberPage sends that
 * message, the handler reloads PersonalData from the JSON saved in SettingsHelper and rewrites the
 * label. The subscription is made in the constructor and removed on both exits, the header back
 * view and the hardware back button. Any new way of leaving the page must also unsubscribe before
 * popping.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TelmeVia.CustomControl;
using TelmeVia.Model;
using TelmeVia.Utilities.Enum;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia.Mine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountSettingPage : CustomContentPage
    {
        /// <summary>
        /// The base constructor receives the header title; backView and PersonalData used below
        /// come from CustomContentPage.
        /// </summary>
        public AccountSettingPage() : base("账号设置")
        {
            var backTapped = new TapGestureRecognizer();
            backTapped.Tapped += async (sender, async) =>
            {
                // The page pops only while it is the top of the stack, so a repeated tap during
                // the pop cannot pop the page beneath it. It unsubscribes first so the departing
                // page no longer handles "BindNumber".
                if (Navigation.NavigationStack.Count > 0
                    && Navigation.NavigationStack.Last().GetType() == typeof(AccountSettingPage))
                {
                    MessagingCenter.Unsubscribe<BindNumberPage>(this, "BindNumber");
                    await Navigation.PopAsync();
                }
            };
            backView.GestureRecognizers.Add(backTapped);
            
            var rootStack = new StackLayout {BackgroundColor = Color.FromHex("#F0F0F2")};
            
            var number = new StackLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 16, 0, 0),
                Padding = new Thickness(16, 10, 8, 10),
                Orientation = StackOrientation.Horizontal
            };
            
            var numberLabel = new Label
            {
                Text = "号码绑定", TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 16
            };
            
            
            // The text is read once here; later changes reach this label only through the
            // "BindNumber" handler, which captures it.
            var mobileLabel = new Label
            {
                Text = PersonalData.MobilePhone,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#989898"),
                FontSize = 16
            };

            // Android needs the "file#family" form to find the bundled icon font, while other
            // platforms use the family name alone.
            var arrow = new Label
            {
                FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                Text = IconfontEnum.Forward, TextColor = Color.FromHex("#A4A4A4"),
                FontSize = ViewSizeEnum.SubMenuforwardSize,
                HorizontalOptions = LayoutOptions.End
            };
            
            number.Children.Add(numberLabel);
            number.Children.Add(mobileLabel);
            number.Children.Add(arrow);
            
            var numberTapped = new TapGestureRecognizer();
            numberTapped.Tapped += async (sender, async) =>
            {
                // This check keeps a quick double tap from pushing a second BindNumberPage on top
                // of the first.
                if (Navigation.NavigationStack.Count == 0
                    || Navigation.NavigationStack.Last().GetType() != typeof(BindNumberPage))
                {
                    await Navigation.PushAsync(new BindNumberPage());
                }
            };
            number.GestureRecognizers.Add(numberTapped);

            var changePassword = new StackLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 16, 0, 0),
                Padding = new Thickness(16, 10, 8, 10),
                Orientation = StackOrientation.Horizontal
            };
            
            var changePasswordLabel = new Label
            {
                Text = "修改密码", TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 16
            };
            
            var changePasswordArrow = new Label
            {
                FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                Text = IconfontEnum.Forward, TextColor = Color.FromHex("#A4A4A4"),
                FontSize = ViewSizeEnum.SubMenuforwardSize,
                HorizontalOptions = LayoutOptions.End
            };
            
            changePassword.Children.Add(changePasswordLabel);
            changePassword.Children.Add(changePasswordArrow);
            
            var changePasswordTapped = new TapGestureRecognizer();
            changePasswordTapped.Tapped += async (sender, async) =>
            {
                if (Navigation.NavigationStack.Count == 0
                    || Navigation.NavigationStack.Last().GetType() != typeof(ChangePasswordPage))
                {
                    await Navigation.PushAsync(new ChangePasswordPage());
                }
            };
            changePassword.GestureRecognizers.Add(changePasswordTapped);
            
            
            // The handler ignores the sender and re-reads the JSON stored in
            // SettingsHelper.PersonalData, so it shows what BindNumberPage saved before sending.
            // Task.Run only moves to a pool thread, which then queues the real work on the main
            // thread, where the PersonalData swap and label update run.
            MessagingCenter.Subscribe<BindNumberPage>(this, "BindNumber", async (sender) =>
            {
                await Task.Run(() => Device.BeginInvokeOnMainThread((() => { PersonalData = Newtonsoft.Json.JsonConvert.DeserializeObject<PersonalData>(Helpers.SettingsHelper.PersonalData); mobileLabel.Text = PersonalData.MobilePhone; })));
            });

            rootStack.Children.Add(number);
            rootStack.Children.Add(changePassword);

            Content = rootStack;
            
            InitializeComponent();
        }

        /// <summary>
        /// The hardware back path must drop the same subscription as the header back handler before
        /// the base handles navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Unsubscribe<BindNumberPage>(this, "BindNumber");
            return base.OnBackButtonPressed();
        }

        private BoxView GenerateSplitor()
        {
            return new BoxView {HeightRequest = 13, HorizontalOptions = LayoutOptions.FillAndExpand, Color = Color.FromHex("#D8D8DA")};
        }
    }
}

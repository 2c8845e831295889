/*
 * A full-screen modal page, built in code, that shows the phone number being called and two hint
 * lines on a blue grid with no navigation bar. The page removes itself from the modal stack after
 * a right swipe, or five seconds after it appears, in each case only if it is still the top modal.
 */
using TelmeVia.CustomControl;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallingPage : BaseContentPage
    {
        string Phone { get; set; }
        string CallType { get; set; }
        long? FromSourceId { get; set; }
        public CallingPage(string phone, long? fromSourceId, string callType)
        {
            Phone = phone;
            FromSourceId = fromSourceId;
            CallType = callType;
            NavigationPage.SetHasNavigationBar(this, false);
            // Three equal rows and columns in a 1:8:1 ratio, so on a 400-unit-wide screen the
            // centre column gets 320 and each side 40.
            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1,GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1,GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1,GridUnitType.Star)},
                },
                ColumnDefinitions =
                {
                   new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
                   new ColumnDefinition{Width=new GridLength(8,GridUnitType.Star)},
                   new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
                }
            };
            grid.BackgroundColor = Color.FromHex("#4CA2DB"); ;
            // The number is drawn at twice the platform's Medium label size.
            Label lbl_Phone = new Label { Text = phone, TextColor = Color.White, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) * 2, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            var stackLayout = new StackLayout
            {
                Children =
                    {
                        new Label{TextColor=Color.FromHex("#80FFFFFF"),Text="请先接通来电，随后将自动呼叫对方",HorizontalOptions=LayoutOptions.Center,VerticalOptions=LayoutOptions.Center},
                        new BoxView { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand,Color=Color.FromHex("#80FFFFFF") },
                        new Label{TextColor=Color.FromHex("#80FFFFFF"),Text="公话电话，花费公司买单",HorizontalOptions=LayoutOptions.Center,VerticalOptions=LayoutOptions.Center}
                    },
                VerticalOptions = LayoutOptions.Center,
            };
            // Number in the top row, hints in the middle row; the bottom row stays empty as
            // spacing.
            grid.Children.Add(lbl_Phone, 1, 0);
            grid.Children.Add(stackLayout, 1, 1);
            var swipeRightRecognizer = new SwipeGestureRecognizer
            {
                Direction = SwipeDirection.Right
            };
            swipeRightRecognizer.Swiped += async (sender, args) =>
            {
                // The Count check guards Last(), which throws on an empty stack; popping only when
                // the top modal is a CallingPage keeps a swipe from closing a different modal
                // pushed above it.
                if (Navigation.ModalStack.Count != 0)
                {
                    var lat = Navigation.ModalStack.Last();
                    if (lat.GetType() == typeof(CallingPage))
                    {
                        await Navigation.PopModalAsync();
                    }
                }
            };
            grid.GestureRecognizers.Add(swipeRightRecognizer);
            this.Content = grid;
            InitializeComponent();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // After the delay the page compares the top modal with this instance, so if it was
            // already swiped away or something was pushed over it, nothing is popped.
            await Task.Delay(5000);
            if (Navigation.ModalStack.Count != 0)
            {
                var lat = Navigation.ModalStack.Last();
                if (lat == this)
                {
                    await Navigation.PopModalAsync();
                }
            }
        }
    }
}

/*
 * Builds a two-entry customer menu page in code and fills in each entry's customer count from a
 * statistics request every time the page appears. The constructor wires up the back tap and
 * creates the MenuList items with icon font images. It shows them in a CollectionView whose row
 * template binds the image, title and converted count, and pushes a detail page when a row is
 * tapped. OnAppearing later writes the fetched counts into those same MenuList objects by index,
 * so entry 0 must stay the own-customer entry and entry 1 the subordinate one. A loading mask is
 * shown while the request runs and is hidden on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using TelmeVia.Converter;
using TelmeVia.CustomControl;
using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.Services;
using TelmeVia.Utilities.Enum;
using Polly;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia.Customer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerMain : CustomContentPage
    {
        /// <summary>
        /// Shared by the constructor, which sets it as the ItemsSource, and OnAppearing, which sets
        /// Count on its items by position.
        /// </summary>
        private List<ListItem> MenuList;
        public CustomerMain() : base("企业通讯录")
        {
            var stackLayout = new StackLayout();

            #region 返回

            var backViewTap = new TapGestureRecognizer();
            backViewTap.Tapped += async (sender, e) =>
            {
                // Pops only when this page is on top of the stack, so a tap that arrives after
                // navigation has moved on does not pop some other page.
                if (Navigation.NavigationStack.Count != 0 && Navigation.NavigationStack.Last().GetType() == typeof(CustomerMain))
                {
                    await Navigation.PopAsync();
                }
            };
            backView.GestureRecognizers.Add(backViewTap);


            #endregion
            var collection = new CollectionView();

            // The titles here are also the keys the row tap handler compares against, so renaming
            // one means changing the matching check in that handler.
            MenuList = new List<ListItem>() {
                    new ListItem(){Title = "我的客户",FontImageSource = new FontImageSource(){

                    Size = ViewSizeEnum.SubMenuIconSize,
                    FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                     Glyph = IconfontEnum.MineCustomer,
                     Color = Color.FromHex("#F09366")}


                    },
                    new ListItem(){
                    Title = "下属客户",
                    FontImageSource = new FontImageSource(){
                        Size = ViewSizeEnum.SubMenuIconSize,
                        FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                        Color = Color.FromHex("#7FE4A4"),
                            Glyph = IconfontEnum.MineCustomerResource
                    }
                    }                   
                                          };

            collection.ItemsSource = MenuList;
            // Selection is turned off; navigation comes only from the tap recognizer attached to
            // each row grid.
            collection.SelectionMode = SelectionMode.None;

            // The template runs once per row, and the row's ListItem becomes the grid's
            // BindingContext, which the bindings and the tap handler read.
            collection.ItemTemplate = new DataTemplate(() =>
            {
                // There are two rows, one for content and one for the separator, and three columns
                // split 2:7:1 for icon, text and arrow. For example, on a screen 880 units high
                // each row asks for 80.
                var frameGird = new Grid
                {

                    RowDefinitions = new RowDefinitionCollection{
                            new RowDefinition{Height = new GridLength(1,GridUnitType.Star)},
                            new RowDefinition{Height = new GridLength(1,GridUnitType.Auto)}
                        },
                    ColumnDefinitions = new ColumnDefinitionCollection{
                                  new ColumnDefinition{Width = new GridLength(2,GridUnitType.Star)},
                                  new ColumnDefinition{Width = new GridLength(7,GridUnitType.Star)},
                                  new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)}
                        },
                    HeightRequest = screenHeight / 11,

                };


                var FristImage = new Image()
                {
                    HeightRequest = 50
                };

                FristImage.SetBinding(Image.SourceProperty, "FontImageSource");

                var messageView = new StackLayout(){
                    Orientation = StackOrientation.Horizontal
                };

                var titleLabel = new Label
                {
                    HeightRequest = 50,
                    VerticalTextAlignment = TextAlignment.Center
                };

                titleLabel.SetBinding(Label.TextProperty, "Title");

                var Count = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center
                };

                // Count is passed through CustomerCountConverter before it is shown next to the
                // title.
                Count.SetBinding(Label.TextProperty, new Binding("Count",converter:new CustomerCountConverter()));


                messageView.Children.Add(titleLabel);
                messageView.Children.Add(Count);

                var Arrow = new Label()
                {
                    FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                    Text = IconfontEnum.Forward,
                    TextColor = Color.FromHex("#A4A4A4"),
                    FontSize = ViewSizeEnum.SubMenuforwardSize,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 0, 10, 0),

                };
                // Children.Add takes left, right, top and bottom. The icon spans column 0 across
                // both rows, so the separator added below in columns 1 to 2 of row 1 starts after
                // the icon.
                frameGird.Children.Add(FristImage, 0, 1, 0, 2);
                frameGird.Children.Add(messageView, 1, 2, 0, 1);
                frameGird.Children.Add(new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = Color.FromHex(ColorEnum.SeparatorColor)
                }, 1, 3, 1, 2);
                frameGird.Children.Add(Arrow, 2, 3, 0, 1);


                #region 选择点击状态栏
                var itemTap = new TapGestureRecognizer();

                itemTap.Tapped += async (sender, async) =>
                {
                    // sender is the grid the recognizer was added to, so its BindingContext is the
                    // tapped ListItem.
                    var choose = (ListItem)((Grid)sender).BindingContext;

                    if (choose.Title == "我的客户")
                    {
                        // Skips the push when the top page is already a MineCustomer, so a quick
                        // double tap does not stack two copies.
                        if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(MineCustomer))

                        {
                            await Navigation.PushAsync(new MineCustomer());
                        }
                    }
                    else if (choose.Title == "下属客户"){
                        // Same guard as above, applied to the Subordinate page.
                        if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(Subordinate))

                        {
                            await Navigation.PushAsync(new Subordinate());
                        }
                    }

                };
                frameGird.GestureRecognizers.Add(itemTap);

                #endregion

                return frameGird;
            });
            stackLayout.Children.Add(collection);


            Content = stackLayout;

            InitializeComponent();

        }

        /// <summary>
        /// Runs on each appearance, so the counts are fetched again after returning from a detail
        /// page.
        /// </summary>
        protected override async void OnAppearing()
        {
            UserDialogs.Instance.ShowLoading("", MaskType.Gradient);
            BaseResponseModel<CusBaseStatistics> response = null;
            try
            {
                // Without a network the request is not attempted: the mask is hidden and a toast
                // is shown instead.
                if (CommonHelper.CheckHasNetwork())
                {
                    response = await ApiService.GetCusBaseStatistics(Token);

                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                    return;
                }
            }
            catch (Exception ex)
            {
                // A request exception hides the mask first and then hands the exception to
                // HandleException.
                UserDialogs.Instance.HideLoading();
                await CommonHelper.HandleException(ex);
                return;

            }
            if (!response.IsSuccess)
            {
                // Failure cases are checked in order. A general error code shows the server
                // message, and an expired token shows the re-login toast and clears the session. A
                // message containing "出现错误" gets a generic busy toast, and anything else shows the
                // server message.
                if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                {
                    CommonHelper.ShortToast(response.Message);
                    UserDialogs.Instance.HideLoading();
                    return;
                }
                else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                {
                    CommonHelper.ShortToast("登录状态失效，请重新登录");
                    UserDialogs.Instance.HideLoading();
                    CommonHelper.ClearSessionInfo();//清除登录数据
                    return;
                }
                else if (response.Message.Contains("出现错误"))
                {
                    CommonHelper.ShortToast("系统正忙，请稍后再试");
                    UserDialogs.Instance.HideLoading();
                    return;
                }
                CommonHelper.ShortToast(response.Message);
                UserDialogs.Instance.HideLoading();
                return;

            }

            // These indexes follow the order in which MenuList was built in the constructor.
            MenuList[0].Count = response.Data.MyCustomerCount;
            MenuList[1].Count = response.Data.SubordinateCustomerCount;


            UserDialogs.Instance.HideLoading();
            base.OnAppearing();
        }
    }
}

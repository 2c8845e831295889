/*
 * Loads and shows a paged list of CustomerCount rows for PersonalData.UserId from
 * ApiService.GetCustomerCountPageList, with a search box, pull-to-refresh and endless scrolling.
 * OnAppearing fetches the first page once. The search box's Completed handler and the refresh
 * command reload from page 1 and replace the list. RemainingItemsThresholdReached appends the next
 * page to the same collection. All of these share pageIndex (the next page to request), Total (the
 * server's count), searchKey and isAdding. Each row shows nickname, role and a converted count,
 * and tapping a row pushes MineCustomer for that row's UserId.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using TelmeVia.CustomControl;
using TelmeVia.Effects;
using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.Services;
using TelmeVia.ViewModel;
using TelmeVia.Utilities.Enum;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia.Customer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Subordinate : CustomContentPage
    { private bool isFirstTime;
        /// <summary>
        /// Built in code rather than XAML. The constructor wires its paging event and item
        /// template, and every full load replaces its ItemsSource.
        /// </summary>
        private CollectionView collectionView;
        private CustomerCountListViewModel CustomerCountListViewModel;
        /// <summary>
        /// Set while a next-page request is in flight. Every exit of the paging handler clears it,
        /// so a stuck true value would stop all further paging.
        /// </summary>
        private bool isAdding;
        /// <summary>
        /// The whole page, including the search header, the RefreshView and the list, is built here
        /// and assigned to Content. XAML only supplies backView.
        /// </summary>
        public Subordinate() : base("下属客户汇总")
        {
            InitializeComponent();
            this.isFirstTime = true;
            this.collectionView = new CollectionView();
            backView.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    // Pops only when this page is on top of the stack, so a second quick tap after
                    // the first pop cannot remove the page underneath.
                    if (Navigation.NavigationStack.Count != 0 && Navigation.NavigationStack.Last().GetType() == typeof(Subordinate))
                    {
                        await Navigation.PopAsync();
                    }
                })
            });


            // The view model only holds Entries. Each full load swaps in a new
            // ObservableCollection, which is then bound as the list's ItemsSource.
            CustomerCountListViewModel = new CustomerCountListViewModel(null);
            // Captured once, so every later request in the handlers below uses the id that was
            // current when the page was built.
            long userId = PersonalData.UserId;
            // The key the shown list was loaded with. Paging asks for more of that list, whatever
            // the search box holds by then.
            string searchKey = null;
            var searchEntry = new Entry()
            {
                Effects =
                {
                    new NoUnderlineEffect()
                },
                Placeholder="请输入关键字进行搜索",
                ClearButtonVisibility=ClearButtonVisibility.WhileEditing,
                HorizontalTextAlignment=TextAlignment.Start,
                FontSize=Device.GetNamedSize(NamedSize.Medium,typeof(Entry)),
                HeightRequest=ViewSizeEnum.EntryHeightRequest
            };
            AiForms.Effects.Border.SetOn(searchEntry, true);
            AiForms.Effects.Border.SetWidth(searchEntry, 0);
            // Runs when the user submits the search box. It restarts paging from page 1 with the
            // typed text and replaces the list only after a successful response.
            searchEntry.Completed += async (sender, args) =>
            {
                UserDialogs.Instance.ShowLoading("", MaskType.Black);
                // Reset before the request. If the request then fails, Total stays 0, so the
                // paging handler's items.Count >= Total check blocks appending until a later load
                // succeeds.
                pageIndex=1;
                Total=0;
                // Stored in the shared searchKey so that later pages of this result use the same
                // key.
                searchKey = searchEntry.Text;
                BaseListResponseModel<CustomerCount> response;
                try
                {
                    response = await ApiService.GetCustomerCountPageList(userId, searchKey, Token,PageSize,pageIndex);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    await CommonHelper.HandleException(ex);
                    return;
                }
                if (!response.IsSuccess)
                {
                    // Error codes are checked before message text. An expired token also clears
                    // the session, a message containing the fixed marker text gets a generic busy
                    // toast, and any other failure shows the server's message. Every branch hides
                    // the loading mask before returning.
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
                        CommonHelper.ClearSessionInfo();
                        return;
                    }
                    else if (response.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast("系统正忙，请稍后再试");
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    else
                    {
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                }
                // A missing Total counts as 0, which both shows the empty text and stops further
                // paging.
                Total = response.Total.GetValueOrDefault();
                if (Total == 0)
                {
                    collectionView.EmptyView = "无数据";
                }
                else{
                collectionView.EmptyView = null;
                }
                // A new collection rather than clearing the old one, so rows from the previous key
                // or page set never mix with the new result.
                CustomerCountListViewModel.Entries = new ObservableCollection<CustomerCount>(response.Data);
                collectionView.ItemsSource = CustomerCountListViewModel.Entries;
                // After page 1 succeeds, pageIndex becomes 2, which is the page the paging handler
                // asks for next.
                pageIndex++;
                 UserDialogs.Instance.HideLoading();
            };
            var refreshView = new RefreshView()
            {
                Content=collectionView
            };
            // Same flow as the search handler. It ends every path by clearing IsRefreshing instead
            // of hiding a loading mask, because the RefreshView shows its own spinner.
            refreshView.Command=new Command(async()=>{
                    pageIndex=1;
                    Total=0;
                    // A refresh applies whatever the search box holds now, even if it was never
                    // submitted, and later pages follow that key.
                    searchKey = searchEntry.Text;
                    BaseListResponseModel<CustomerCount> response;
                    try
                    {
                        response = await ApiService.GetCustomerCountPageList(userId, searchKey, Token,PageSize,pageIndex);
                    }
                    catch (Exception ex)
                    {
                        // Without this, the refresh spinner would keep turning after a failed
                        // request.
                        refreshView.IsRefreshing=false;
                        await CommonHelper.HandleException(ex);
                        return;
                    }
                     if (!response.IsSuccess)
                    {
                        if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(response.Message);
                            refreshView.IsRefreshing=false;
                            return;
                        }
                        else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            refreshView.IsRefreshing=false;
                            CommonHelper.ClearSessionInfo();
                            return;
                        }
                        else if (response.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            refreshView.IsRefreshing=false;
                            return;
                        }
                        else
                        {
                            CommonHelper.ShortToast(response.Message);
                            refreshView.IsRefreshing=false;
                            return;
                        }
                    }
                    // As after a search, the "no data" text shows only when the new list is empty.
                    Total=response.Total.GetValueOrDefault();
                    collectionView.EmptyView = Total == 0 ? "无数据" : null;
                    CustomerCountListViewModel.Entries=new ObservableCollection<CustomerCount>(response.Data);
                    collectionView.ItemsSource=CustomerCountListViewModel.Entries;
                    pageIndex++;
                     refreshView.IsRefreshing=false;
            });
            // The layout is a header grid with the icon and the search entry, a thin separator,
            // and the RefreshView holding the list, stacked with no spacing.
            Content = new StackLayout()
            {
                Children =
                {
                    new Grid()
                    {
                         // The Auto column sizes to the search icon, and the Star column gives the
                         // entry all remaining width.
                         ColumnDefinitions=new ColumnDefinitionCollection
                         {
                             new ColumnDefinition()
                             {
                                 Width=new GridLength(1,GridUnitType.Auto)
                             },
                             new ColumnDefinition()
                             {
                                 Width=new GridLength(1,GridUnitType.Star)
                             }
                         },
                         RowDefinitions=new RowDefinitionCollection
                         {
                             new RowDefinition()
                             {
                                 Height=GridLength.Auto
                             }
                         },
                         Children=
                         {
                             {
                                 new Label()
                                 {
                                     // Android loads a custom font by file name plus family
                                     // ("file#family"), while other platforms use the family name
                                     // alone.
                                     FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                                     Text = IconfontEnum.Search,
                                     VerticalOptions =LayoutOptions.CenterAndExpand,
                                     Margin=new Thickness(10,0,0,0),
                                     FontSize=Device.GetNamedSize(NamedSize.Large,typeof(Label)),
                                 },0,0 },
                            {
                                searchEntry,1,0 }
                         }
                    },
                    new BoxView(){ HeightRequest=ViewSizeEnum.SearchDataSepHeightRequest,HorizontalOptions=LayoutOptions.FillAndExpand,Color=Color.FromHex("#D8D8DA")},
                    refreshView,
                },
                Spacing = 0
            };

            collectionView.SelectionMode = SelectionMode.None;
            // The event fires once only two items remain below the visible area, so the next page
            // starts loading before the user reaches the end.
            collectionView.RemainingItemsThreshold = 2;
            collectionView.RemainingItemsThresholdReached += async (sender, e) =>
            {
                // The event can fire again while the await below is pending. This flag drops those
                // repeats so the same page is not requested twice.
                if (!isAdding)
                {
                    isAdding = true;
                    // Nothing to append to before the first successful load, or when the current
                    // result is empty.
                    if (!(collectionView.ItemsSource is IList<CustomerCount> items) || items.Count == 0)
                    {
                        isAdding = false;
                        return;
                    }

                    // Example with a page size of 20 and Total 45: loads give 20, then 40, then 45
                    // items. At 45 >= 45 the handler returns without a request.
                    if (items.Count >= Total)
                    {
                        isAdding = false;
                        return;
                    }

                    UserDialogs.Instance.ShowLoading("", MaskType.Black);

                    BaseListResponseModel<CustomerCount> response;
                    try
                    {
                        // Uses the key of the list being shown, not the current box text, so
                        // appended rows belong to the same result.
                        response = await ApiService.GetCustomerCountPageList(userId, searchKey, Token, PageSize, pageIndex);
                    }
                    catch (Exception ex)
                    {
                        isAdding = false;
                        UserDialogs.Instance.HideLoading();
                        await CommonHelper.HandleException(ex);
                        return;
                    }
                    if (!response.IsSuccess)
                    {
                        if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(response.Message);
                            isAdding = false;
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            isAdding = false;
                            UserDialogs.Instance.HideLoading();
                            CommonHelper.ClearSessionInfo();
                            return;
                        }
                        else if (response.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            isAdding = false;
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        else
                        {
                            CommonHelper.ShortToast(response.Message);
                            isAdding = false;
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                    }
                    // Refreshed from each page, so a server count that changed since page 1 still
                    // bounds paging correctly.
                    Total = response.Total.GetValueOrDefault();
                    // Adding to the bound ObservableCollection notifies the CollectionView, which
                    // appends rows without rebinding or losing the scroll position.
                    foreach (var item in response.Data)
                    {
                        items.Add(item);
                    }

                    isAdding = false;
                    // Advanced only after a successful append, so a failed request leaves
                    // pageIndex alone and the next threshold event retries the same page.
                    pageIndex++;
                    UserDialogs.Instance.HideLoading();
                }
            };
            collectionView.ItemTemplate = new DataTemplate(() =>
            {
                var nicknamelbl = new Label()
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center
                };
                nicknamelbl.SetBinding(Label.TextProperty, "NickName");
                var rolelbl = new Label()
                {
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.FromHex("#999999")
                };
                rolelbl.SetBinding(Label.TextProperty, "RoleName");
                var countlbl = new Label()
                {
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    TextColor = Color.FromHex("#999999")
                };
                countlbl.SetBinding(Label.TextProperty, new Binding("Count", converter: new Converter.CustomerCountConverter()));
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += async (sender, args) =>
                {
                    // The gesture is attached to the row grid, so the sender is that grid, and its
                    // BindingContext is the row's CustomerCount item.
                    var item=(CustomerCount)((Grid)sender).BindingContext;
                    // Skips the push when MineCustomer is already on top, so a double tap does not
                    // open two copies.
                    if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(MineCustomer))
                    {
                        await Navigation.PushAsync(new MineCustomer(item.UserId));
                    }
                };
                // Nickname sits at column 0 row 0 and role at column 0 row 1. The converted count
                // sits at column 1 row 0, pushed to the right edge by EndAndExpand.
                var grid = new Grid()
                {
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        },
                        new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                        new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        }
                    },
                    RowSpacing = 5,
                    GestureRecognizers =
                    {
                        tapGesture
                    },
                    Margin = new Thickness(10, 0, 10, 0),
                    Children =
                    {
                        {
                            nicknamelbl,
                            0,
                            0
                        },
                        {
                            rolelbl,
                            0,
                            1
                        },
                        {
                            countlbl,
                            1,
                            0
                        }
                    },
                    Padding = new Thickness(0, 10, 0, 10)
                };
                // Wraps each row with a one-pixel separator line beneath it.
                return new StackLayout()
                {
                    Children =
                    {
                        grid,
                        new BoxView()
                        {
                            HeightRequest = 1,
                            HorizontalOptions= LayoutOptions.FillAndExpand,
                            Color = Color.FromHex(ColorEnum.SeparatorColor)
                        }
                    },
                    Spacing = 0
                };
            });
        }

        protected override async void OnAppearing()
        {
            // Limits the automatic load to the first appearance. Coming back from MineCustomer
            // keeps the list, search key and paging position as they were.
            if (isFirstTime)
            {
                UserDialogs.Instance.ShowLoading("", MaskType.Black);

                BaseListResponseModel<CustomerCount> response;
                try
                {
                    // The first load passes an empty key and leaves searchKey unset. It starts
                    // from pageIndex's initial value, since this path does not reset it.
                    response = await ApiService.GetCustomerCountPageList(PersonalData.UserId, "", Token, PageSize, pageIndex);
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    // Cleared on failure as well, so a failed first load is not retried on the
                    // next appearance; pull-to-refresh or a search is the way to reload.
                    isFirstTime = false;
                    await CommonHelper.HandleException(ex);
                    return;
                }
                if (!response.IsSuccess)
                {
                    if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        return;
                    }
                    else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        UserDialogs.Instance.HideLoading();
                        CommonHelper.ClearSessionInfo();
                        isFirstTime = false;
                        return;
                    }
                    else if (response.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast("系统正忙，请稍后再试");
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        return;
                    }
                    else
                    {
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        return;
                    }
                }

                Total = response.Total.GetValueOrDefault();
                CustomerCountListViewModel.Entries = new ObservableCollection<CustomerCount>(response.Data);
                collectionView.ItemsSource = CustomerCountListViewModel.Entries;
                // From here, the threshold event requests the page after the first.
                pageIndex++;
                UserDialogs.Instance.HideLoading();

                isFirstTime = false;
            }
            // In the first-time case this runs only after the awaited load has finished.
            base.OnAppearing();
        }
    }
}

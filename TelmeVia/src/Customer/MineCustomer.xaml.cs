/*
 * Shows a paged, searchable list of customers, either the signed-in user's own or those of a
 * subordinate whose id is passed in, with a dial shortcut and a detail view for each row. The list
 * is loaded on first appearance, by search, by pull-to-refresh, and after a CustomerEdit page
 * sends a "CustomerAdd" message. Scrolling near the end fetches the next page. Every loader calls
 * ApiService.GetCustomers and shares the pageIndex and Total counters. Every loader handles a
 * missing network, an exception, an error code, an expired token and other failure messages the
 * same way before it touches the list.
 */
using Acr.UserDialogs;
using TelmeVia.CustomControl;
using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.Services;
using TelmeVia.Effects;
using TelmeVia.Utilities;
using TelmeVia.Utilities.Enum;
using TelmeVia.ViewModel;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia.Customer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MineCustomer : CustomContentPage
    {
        /// <summary>
        /// True until OnAppearing has made its one attempt at the first load. It is cleared on
        /// failure as well, so later appearances never reload on their own; search, refresh or an
        /// added customer must be used instead.
        /// </summary>
        bool isFirstTime = true;


        /// <summary>
        /// Its Completed event runs the search. Reload and refresh also read its current text.
        /// </summary>
        Entry searchEntry;
        /// <summary>
        /// The key the shown list was loaded with. Paging asks for more of that list, whatever the
        /// search box holds by then.
        /// </summary>
        string searchKey;
        /// <summary>
        /// Wraps collectionView so that a pull gesture runs RefreshCustomers. Its IsRefreshing flag
        /// must be reset on every exit from that method.
        /// </summary>
        RefreshView refreshView;

        CollectionView collectionView;
        /// <summary>
        /// Holds the current Entries collection. Each full load replaces that collection, while
        /// LoadMoreCustomers appends to it in place.
        /// </summary>
        CustomerListViewModel customerListViewModel;

        /// <summary>
        /// Zero means the signed-in user's own customers. Any other value is sent as-is to
        /// GetCustomers as the owner id.
        /// </summary>
        private long belongToUserId=0;

        /// <summary>
        /// Guards LoadMoreCustomers so that only one page request is in flight. It must be cleared
        /// on every exit path, or paging stops for good.
        /// </summary>
        private bool isAdding;

        /// <summary>
        /// The customers of the signed-in user (no id, or 0), or of the subordinate whose id is given.
        /// </summary>
        public MineCustomer(long? userId = null)
            : base(userId.GetValueOrDefault() == 0 ? ListItemTitleEnum.MineCustomer : ListItemTitleEnum.SubordinateCustomer,
                   new Label { FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont", Text = IconfontEnum.Add })
        {
            // A null id becomes 0, which matches the title chosen in the base call above.
            belongToUserId = userId.GetValueOrDefault();
            // Entries is assigned only after a successful load. Before that, collectionView has no
            // ItemsSource, so LoadMoreCustomers exits at its null check.
            customerListViewModel = new CustomerListViewModel(null);
            // backView and extraView are the header views of the base page. Here they become back
            // and add buttons.
            backView.GestureRecognizers.Add(Tap(contactBack));
            extraView.GestureRecognizers.Add(Tap(contactAdd));

            searchEntry = new Entry
            {
                Placeholder = "请输入关键字进行搜索",
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)),
                HeightRequest = ViewSizeEnum.EntryHeightRequest,
                Effects = { new NoUnderlineEffect() }
            };
            searchEntry.Completed += SearchButton_Clicked;
            // A RemainingItemsThreshold of 2 raises the paging event once the view scrolls to
            // within two items of the end. Each row is built by CreateTemplate.
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                RemainingItemsThreshold = 2,
                ItemTemplate = new DataTemplate(CreateTemplate)
            };
            collectionView.RemainingItemsThresholdReached += LoadMoreCustomers;
            // The refresh gesture only starts RefreshCustomers; the spinner stays on until that
            // method sets IsRefreshing to false.
            refreshView = new RefreshView { Content = collectionView, Command = new Command(RefreshCustomers) };
            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label { FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont", Text = IconfontEnum.Search, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(10, 0, 0, 0) },
                            searchEntry
                        }
                    },
                    new BoxView { HeightRequest = ViewSizeEnum.SearchDataSepHeightRequest, Color = Color.FromHex("#D8D8DA") },
                    refreshView
                }
            };
            // The subscription is removed only in OnBackButtonPressed and contactBack.
            MessagingCenter.Subscribe<CustomerEdit>(this, "CustomerAdd", OnCustomerAdded);
            InitializeComponent();
        }


        /// <summary>
        /// Runs the first-page load once, with a full-screen loading mask. base.OnAppearing is
        /// called afterwards on the success path, and on paths that end before the request.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (isFirstTime)
            {
                UserDialogs.Instance.ShowLoading("", MaskType.Black);
                BaseListResponseModel<CustomerData> response = null;

                try
                {
                    // Without a network, the request is skipped, the mask is hidden and a toast is
                    // shown.
                    if (CommonHelper.CheckHasNetwork())
                    {
                        // The first load passes an empty key, not the search box text.
                        response = await ApiService.GetCustomers(belongToUserId, "", Token, PageSize, pageIndex);

                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    await CommonHelper.HandleException(ex);
                    return;
                }




                // Execution reaches this check only when the request returned, because each path
                // that leaves response null returns first. Each failure branch hides the mask and
                // clears isFirstTime before it returns.
                if (!response.IsSuccess)
                {
                    // The server's own message is shown for the generic error code.
                    if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        CommonHelper.ShortToast(response.Message);

                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        return;
                    }
                    // An expired token clears the stored session as well as showing a toast.
                    if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        UserDialogs.Instance.HideLoading();
                        CommonHelper.ClearSessionInfo();
                        isFirstTime = false;
                        
                        return;
                    }
                    // A message containing this phrase is replaced with a fixed busy toast. Any
                    // other failure message is shown as received.
                    if(response.Message.Contains("出现错误"))
                    {

                        CommonHelper.ShortToast("系统正忙，请稍后再试");

                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        return;
                    }
                   
                    CommonHelper.ShortToast(response.Message);
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    return;
                }

                // A missing total is treated as 0. LoadMoreCustomers compares the loaded count
                // with Total, so a 0 here stops paging at once.
                Total = response.Total??0;

                // The page is wrapped in an ObservableCollection, so that items added later by
                // LoadMoreCustomers show up without rebinding.
                customerListViewModel.Entries = new System.Collections.ObjectModel.ObservableCollection<CustomerData>(response.Data);
                collectionView.ItemsSource = customerListViewModel.Entries;
                // Page 1 has now been shown, so the next paging request asks for page 2. This
                // assumes pageIndex was 1 before the first load.
                pageIndex++;
                UserDialogs.Instance.HideLoading();
                isFirstTime = false;


            }



            base.OnAppearing();
        }

        /// <summary>
        /// The hardware back button drops the "CustomerAdd" subscription before it leaves the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Unsubscribe<Customer.CustomerEdit>(this, "CustomerAdd");
            return base.OnBackButtonPressed();

        }
        async void contactAdd(System.Object sender, System.EventArgs async)
        {
            // A CustomerEdit is pushed for a new, empty CustomerData unless one is already on top
            // of the stack. This stops a double tap from opening two editors.
            if (this.Navigation.NavigationStack.Count == 0 || this.Navigation.NavigationStack.Last().GetType() != typeof(CustomerEdit))
            {
                await this.Navigation.PushAsync(new CustomerEdit(new CustomerData()));


            }
            
        }

        async void contactBack(System.Object sender, System.EventArgs async)
        {
            // The page is popped only while it is the top page. The subscription is removed first,
            // so an add made elsewhere no longer reloads it.
            if (this.Navigation.NavigationStack.Count != 0 && this.Navigation.NavigationStack.Last().GetType() == typeof(MineCustomer))
            {
                MessagingCenter.Unsubscribe<Customer.CustomerEdit>(this, "CustomerAdd");
                await this.Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Runs a new search from page 1. Total is reset before the request, so LoadMoreCustomers
        /// will not page while it runs.
        /// </summary>
        async void SearchButton_Clicked(object sender, EventArgs args)
        {
            UserDialogs.Instance.ShowLoading("", MaskType.Black);
            pageIndex = 1;
            Total = 0;
            BaseListResponseModel<CustomerData> response = null;

            try
            {
                if (CommonHelper.CheckHasNetwork())
                {
                    // The search box text is recorded here, so that later pages ask for the same
                    // filter even if the box is edited afterwards.
                    searchKey = searchEntry.Text;
                    response = await ApiService.GetCustomers(belongToUserId, searchKey, Token, PageSize, pageIndex);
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
                UserDialogs.Instance.HideLoading();
                await CommonHelper.HandleException(ex);
                return;
            }

            if (!response.IsSuccess)
            {
                if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                {
                    CommonHelper.ShortToast(response.Message);
                    UserDialogs.Instance.HideLoading();
                    return;
                }
                if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                {
                    CommonHelper.ShortToast("登录状态失效，请重新登录");
                    UserDialogs.Instance.HideLoading();
                    CommonHelper.ClearSessionInfo();
                    return;
                }
                if (response.Message.Contains("出现错误"))
                {
                    CommonHelper.ShortToast("系统正忙，请稍后再试");
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                CommonHelper.ShortToast(response.Message);
                UserDialogs.Instance.HideLoading();
                return;
            }

            Total = response.Total ?? 0;
            // Only the search path sets EmptyView. A "no data" text set here stays in place until
            // the next search that returns rows.
            if (Total == 0)
            {
                collectionView.EmptyView = "无数据";
            }
            else
            {
                collectionView.EmptyView = null;
            }

            // The list is replaced, not appended. For example, with Total 25, the first page is
            // shown and pageIndex becomes 2.
            customerListViewModel.Entries = new System.Collections.ObjectModel.ObservableCollection<CustomerData>(response.Data);
            collectionView.ItemsSource = customerListViewModel.Entries;
            pageIndex++;
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Handles the "CustomerAdd" message. The Task.Run callback only queues ReloadCustomers
        /// onto the main thread, because that method touches views and dialogs.
        /// </summary>
        async void OnCustomerAdded(CustomerEdit sender)
        {
            await Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(ReloadCustomers);
            });
        }

        /// <summary>
        /// Works like the search path: it restarts from page 1 with the current search box text. It
        /// does not change EmptyView.
        /// </summary>
        async void ReloadCustomers()
        {
            UserDialogs.Instance.ShowLoading("", MaskType.Black);
            pageIndex = 1;
            Total = 0;
            BaseListResponseModel<CustomerData> response = null;

            try
            {
                if (CommonHelper.CheckHasNetwork())
                {
                    searchKey = searchEntry.Text;
                    response = await ApiService.GetCustomers(belongToUserId, searchKey, Token, PageSize, pageIndex);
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
                UserDialogs.Instance.HideLoading();
                await CommonHelper.HandleException(ex);
                return;
            }

            if (!response.IsSuccess)
            {
                if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                {
                    CommonHelper.ShortToast(response.Message);
                    UserDialogs.Instance.HideLoading();
                    return;
                }
                if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                {
                    CommonHelper.ShortToast("登录状态失效，请重新登录");
                    UserDialogs.Instance.HideLoading();
                    CommonHelper.ClearSessionInfo();
                    return;
                }
                if (response.Message.Contains("出现错误"))
                {
                    CommonHelper.ShortToast("系统正忙，请稍后再试");
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                CommonHelper.ShortToast(response.Message);
                UserDialogs.Instance.HideLoading();
                return;
            }

            Total = response.Total ?? 0;

            customerListViewModel.Entries = new System.Collections.ObjectModel.ObservableCollection<CustomerData>(response.Data);
            collectionView.ItemsSource = customerListViewModel.Entries;
            // After this reload the next paging request is for page 2.
            pageIndex++;
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Appends the next page when the view nears the end of the list. It does nothing while
        /// another request is pending, when no list is loaded yet, or when all rows are already
        /// shown.
        /// </summary>
        async void LoadMoreCustomers(object sender, EventArgs e)
        {
            if (isAdding)
            {
                return;
            }

            isAdding = true;
            // ItemsSource is the ObservableCollection set by the loaders. It implements IList, so
            // adding to it updates the view in place.
            IList<CustomerData> items = collectionView.ItemsSource as IList<CustomerData>;
            if (items == null || items.Count == 0)
            {
                isAdding = false;
                return;
            }
            // Paging stops once the loaded count reaches Total. For example, if the page size were
            // 10 and Total 25, loads give 10, 20 and then 25 rows; at 25 rows, 25 >= 25 ends
            // paging.
            if (items.Count >= Total)
            {
                isAdding = false;
                return;
            }

            UserDialogs.Instance.ShowLoading("", MaskType.Black);
            BaseListResponseModel<CustomerData> response = null;

            try
            {
                if (CommonHelper.CheckHasNetwork())
                {
                    // Uses searchKey, the key the shown list was loaded with, and not the search
                    // box text.
                    response = await ApiService.GetCustomers(belongToUserId, searchKey, Token, PageSize, pageIndex);
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    isAdding = false;
                    CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                    return;
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                isAdding = false;
                await CommonHelper.HandleException(ex);
                return;
            }

            // Every failure branch clears isAdding before it returns, so the next threshold event
            // can try again.
            if (!response.IsSuccess)
            {
                if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                {
                    CommonHelper.ShortToast(response.Message);
                    isAdding = false;
                    UserDialogs.Instance.HideLoading();
                    return;
                }
                if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                {
                    CommonHelper.ShortToast("登录状态失效，请重新登录");
                    isAdding = false;
                    UserDialogs.Instance.HideLoading();
                    CommonHelper.ClearSessionInfo();
                    return;
                }
                if (response.Message.Contains("出现错误"))
                {
                    CommonHelper.ShortToast("系统正忙，请稍后再试");
                    isAdding = false;
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                CommonHelper.ShortToast(response.Message);
                isAdding = false;
                UserDialogs.Instance.HideLoading();
                return;
            }

            // Total is taken again from this response, so a changed server count moves the paging
            // limit.
            Total = response.Total ?? 0;
            foreach (CustomerData customer in response.Data)
            {
                items.Add(customer);
            }
            isAdding = false;
            // pageIndex only advances after a successful page. A failed request therefore asks for
            // the same page again on the next threshold event.
            pageIndex++;
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Runs on the refresh gesture. It follows the same flow as ReloadCustomers, but it ends
        /// the refresh spinner instead of showing the loading mask.
        /// </summary>
        async void RefreshCustomers()
        {
            pageIndex = 1;
            Total = 0;
            BaseListResponseModel<CustomerData> response = null;

            try
            {
                if (CommonHelper.CheckHasNetwork())
                {
                    searchKey = searchEntry.Text;
                    response = await ApiService.GetCustomers(belongToUserId, searchKey, Token, PageSize, pageIndex);
                }
                else
                {
                    // Every early exit clears IsRefreshing, because the spinner stays visible
                    // until this flag is cleared.
                    refreshView.IsRefreshing = false;
                    CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                    return;
                }
            }
            catch (Exception ex)
            {
                refreshView.IsRefreshing = false;
                await CommonHelper.HandleException(ex);
                return;
            }

            if (!response.IsSuccess)
            {
                if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                {
                    CommonHelper.ShortToast(response.Message);
                    refreshView.IsRefreshing = false;
                    return;
                }
                if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                {
                    CommonHelper.ShortToast("登录状态失效，请重新登录");
                    refreshView.IsRefreshing = false;
                    CommonHelper.ClearSessionInfo();
                    return;
                }
                if (response.Message.Contains("出现错误"))
                {
                    CommonHelper.ShortToast("系统正忙，请稍后再试");
                    refreshView.IsRefreshing = false;
                    return;
                }

                CommonHelper.ShortToast(response.Message);
                refreshView.IsRefreshing = false;
                return;
            }

            Total = response.Total ?? 0;

            customerListViewModel.Entries = new System.Collections.ObjectModel.ObservableCollection<CustomerData>(response.Data);
            collectionView.ItemsSource = customerListViewModel.Entries;
            pageIndex++;
            refreshView.IsRefreshing = false;
        }

        /// <summary>
        /// Builds one row: three text rows on the left, a dial icon spanning all rows on the right,
        /// and a separator line below. Each view binds to the CustomerData item it shows.
        /// </summary>
        private View CreateTemplate()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The text column takes the remaining width, and the Auto column is only as wide as
            // the dial icon.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            grid.RowSpacing = 5;



            Label lblCustomerCompanyName = new Label
            {
                FontSize = 14,
                TextColor = Color.FromHex("#5C5C5C"),
                VerticalOptions = LayoutOptions.Center,
            };
            lblCustomerCompanyName.SetBinding(
                    Label.TextProperty,
                    "CustomerCompanyName");

            Label lblIndustryName = new Label
            {
                FontSize = 14,
                TextColor = Color.FromHex("#7F7F7F"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            lblIndustryName.SetBinding(
                      Label.TextProperty,
                      "IndustryName");

            
            Label lblCustomerPhone = new Label
            {
                FontSize = 14,
                TextColor = Color.FromHex("#999999"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // This label is bound to CustomerName.
            lblCustomerPhone.SetBinding(
                      Label.TextProperty,
                      "CustomerName");
           




            var lblphoneImg = new Label()
            {

                FontSize = 40,
                FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                Text = IconfontEnum.Op_Dial,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex(ColorEnum.NormalOpColor),

            };
            var tapPhone = new TapGestureRecognizer();
            // The label's BindingContext is the row's CustomerData item. The item decides which
            // number is dialled and which masked number the calling page shows.
            tapPhone.Tapped += async (object sender, EventArgs args) =>
            {
                //拨打电话，跳转到某个页面，然后在页面上直接呼出电话,传递item数据
                CustomerData currentItem = (CustomerData)((Label)sender).BindingContext;

                

                string phone = string.Empty;
                string pseudoPhone = string.Empty;

                // CustomerPhone is preferred. CustomerTel is used only when CustomerPhone is
                // empty, and each brings its own pseudo counterpart.
                if (!string.IsNullOrEmpty(currentItem.CustomerPhone))
                {
                    phone = currentItem.CustomerPhone;
                    pseudoPhone = currentItem.PseudoCustomerPhone;
                }
                else if (!string.IsNullOrEmpty(currentItem.CustomerTel))
                {
                    phone = currentItem.CustomerTel;
                    pseudoPhone = currentItem.PseudoCustomerTel;
                }

                // If both numbers are empty, a toast is shown and no call is made.
                if (string.IsNullOrEmpty(phone))
                {
                    CommonHelper.ShortToast("未配置号码，无法拨打");
                    return;
                }

                //拔打方式
                var callSetting = SettingsHelper.CallSetting;
                

                // The CallSetting value picks the dial method. "1" goes through the server, "2"
                // dials from the device, and any other value does nothing on tap.
                if (callSetting == "1")
                {
                    // Contacts permission is required, because the number returned by the server
                    // is saved as a contact before the call.
                    var status = CrossPermissions.Current.RequestPermissionsAsync(Permission.Contacts);
                    var res = ((await status)[Permission.Contacts]);
                    if (res != PermissionStatus.Granted)
                    {
                        CommonHelper.ShortToast("请先授予通讯录的权限");

                        return;

                    }

                    #region 铃铛拨打方式

                    // The server is asked to set up the call for this customer id and number. The
                    // returned Data is the number saved to contacts under the company name.
                    BaseResponseModel<string> responseData=null;

                    try
                    {
                        if (CommonHelper.CheckHasNetwork())
                        {
                            //客服中心中的电话为小铃铛 bellType=2


                            responseData = await ApiService.InvokeCallCenter(currentItem.Id, phone, CallType.Customer, Token);

                        }
                        else
                        {
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        await CommonHelper.HandleException(ex);
                        return;
                    }

                    // Failures are handled as in the list loaders, with toasts only, since no mask
                    // or spinner is shown here.
                    if (!responseData.IsSuccess)
                    {
                        if (responseData.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(responseData.Message);
                            return;
                        }
                        if (responseData.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");

                            CommonHelper.ClearSessionInfo();

                            return;
                        }
                        if (responseData.Message.Contains("出现错误"))
                        {

                            CommonHelper.ShortToast("系统正忙，请稍后再试");

                            return;
                        }

                        CommonHelper.ShortToast(responseData.Message);
                        return;
                    }
                    //添加号码
                    
                    await DependencyService.Get<IUserContactsService>().AddContact(PersonalData.CompanyName, responseData.Data);


                    // CallingPage is opened modally, without animation, unless one is already on
                    // top of the modal stack. It receives the pseudo number, not the real one.
                    if (this.Navigation.ModalStack.Count == 0 || this.Navigation.ModalStack.Last().GetType() != typeof(CallingPage))
                    {
                        await this.Navigation.PushModalAsync(new CallingPage(pseudoPhone, currentItem.Id, CallType.Customer), false);

                    }
                    #endregion

                }
                else if (callSetting == "2")
                {
                    #region 直接手机呼出方式

                    // On Android, the user first confirms the number in a dialog. Phone permission
                    // is then checked, and requested only if it is missing.
                    if (Device.RuntimePlatform == "Android")
                    {
                        var config = new Acr.UserDialogs.ConfirmConfig
                        {
                            Message = $"确定要拨打:{phone}吗?",
                            OkText = "确定",
                            CancelText = "取消"


                        };


                        var confirmResult = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(config);

                        if (confirmResult)
                        {
                            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);
                            if (status != PermissionStatus.Granted)
                            {
                                status = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Phone))[Permission.Phone];
                            }

                            // If permission is granted, the call is placed. If it is still
                            // Unknown, nothing happens and no toast is shown. Any other status
                            // shows a toast.
                            if (status == PermissionStatus.Granted)
                            {

                                DependencyService.Get<IPhoneCallService>().MakeQuickCall(phone);
                            }
                            else if (status != PermissionStatus.Unknown)
                            {
                                CommonHelper.ShortToast("请先授予拨打电话的权限");
                                return;
                            }


                        }
                    }

                    #region 原生呼叫方式iOS
                    else
                    {
                        // On other platforms, the call is placed at once, with no confirmation or
                        // permission check.
                        DependencyService.Get<IPhoneCallService>().MakeQuickCall(phone);
                    }
                    #endregion



                    #endregion
                }



            };
            lblphoneImg.GestureRecognizers.Add(tapPhone);


            grid.Children.Add(lblCustomerCompanyName, 0, 0); // row =1 col=0， 且 占1行1列




            grid.Children.Add(lblIndustryName, 0, 1); // row =2 col=0， 且 占1行1列
            
            grid.Children.Add(lblCustomerPhone, 0, 2); // row =3 col=0， 且 占1行1列

            // This overload takes left, right, top and bottom. So the icon fills column 1, and
            // rows 0 to 2 are spanned because the end values are exclusive.
            grid.Children.Add(lblphoneImg, 1, 2, 0, 3);



            var tapGestureRecognizerDetail = new TapGestureRecognizer();
            tapGestureRecognizerDetail.Tapped += async (object sender, EventArgs args) =>
            {


                // The whole grid opens CustomerDetail for its bound item, unless that page is
                // already on top of the navigation stack.
                CustomerData item = (CustomerData)((Grid)sender).BindingContext;
                if (this.Navigation.NavigationStack.Count == 0 || this.Navigation.NavigationStack.Last().GetType() != typeof(CustomerDetail))
                {
                    await this.Navigation.PushAsync(new CustomerDetail(item));


                }
            };
            grid.GestureRecognizers.Add(tapGestureRecognizerDetail);

            grid.Margin = new Thickness(10, 0, 10, 0);
            grid.Padding = new Thickness(0, 10, 0, 10);

            
            StackLayout stackLayout = new StackLayout();
            stackLayout.Children.Add(grid);
            // A one-unit line in the separator color follows each row. Spacing 0 keeps it right
            // against the grid.
            stackLayout.Children.Add(new BoxView() { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, Color = Color.FromHex(ColorEnum.SeparatorColor) });
            stackLayout.Spacing = 0;
            return stackLayout;

        }


    }
}

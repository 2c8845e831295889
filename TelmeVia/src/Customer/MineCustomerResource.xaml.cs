/*
 * Shows a user's customer leads in two tabs, one for leads not yet called and one for called
 * leads. Each tab is a CollectionView inside a RefreshView, fed from ApiService.GetCustomerRess.
 * The tabs keep separate page indexes, totals and search models, but share the scroll-loading
 * guard and the status-button tap throttle. The first tab loads in OnAppearing and the second on
 * its first selection. Pull-to-refresh and the search and edit messages reload page 1, while the
 * scroll threshold appends the next page. Rows place calls or change a lead's status, rolling back
 * on failure. Subscriptions end on either back action.
 */
using TelmeVia.Converter;
using TelmeVia.CustomControl;
using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.ViewModel;
using Plugin.Permissions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions.Abstractions;
using TelmeVia.Services;
using Acr.UserDialogs;
using TelmeVia.Search;
using TelmeVia.Utilities.Enum;

namespace TelmeVia.Customer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MineCustomerResource : CustomContentPage
    {
        /// <summary>
        /// Lets OnAppearing fetch the first tab only once; every exit of that fetch clears it,
        /// whether the load worked or not.
        /// </summary>
        bool isFirstTime = true;
        /// <summary>
        /// Same one-shot guard for the called tab, checked and cleared in
        /// TabViewControl_PositionChanged when position 1 is first selected.
        /// </summary>
        bool isDialedFirstTime = true;
        /// <summary>
        /// True while a scroll-triggered page load is running; both threshold handlers test and
        /// reset this one flag.
        /// </summary>
        bool isAdding;
        /// <summary>
        /// Page size for the called tab, copied from PageSize in the constructor, so both tabs
        /// start with equal page sizes.
        /// </summary>
        int dialedPageSize;
        /// <summary>
        /// Next page number the called tab will request; starts at 1 and is set back to 1 by its
        /// refresh, search and edit reloads.
        /// </summary>
        int dialedpageIndex = 1;
        /// <summary>
        /// Server-reported count for the called tab; the scroll handler compares the loaded row
        /// count with it to decide whether more pages exist.
        /// </summary>
        int dialedTotal;

        /// <summary>
        /// The not-yet-called list, built in code in the constructor and placed in the first tab
        /// through its RefreshView.
        /// </summary>
        CollectionView collectionView;
        /// <summary>
        /// The called list, built the same way and placed in the second tab.
        /// </summary>
        CollectionView dialedCollectionView;

        /// <summary>
        /// Read by both scroll handlers to allow the list to sit one row short of the total; each
        /// exit from those handlers sets it back to false, so it affects at most one check.
        /// </summary>
        bool isDeleteItem;
        /// <summary>
        /// Time of the last accepted status-button tap; null until the first one, and shared by
        /// every row's pending, valid and invalid buttons.
        /// </summary>
        DateTime? lastClickTime = null;

        /// <summary>
        /// Passed to every list request made by this page; it may be null, as the constructor takes
        /// a nullable value.
        /// </summary>
        long? TaskId;

        /// <summary>
        /// Holds the called tab's rows; its Entries collection is replaced on each full reload and
        /// then bound as the list's ItemsSource.
        /// </summary>
        CustomerResListViewModel dialedCustomerResListViewModel;
        /// <summary>
        /// Same for the not-yet-called tab; the scroll handler appends to the Entries collection
        /// that is currently bound.
        /// </summary>
        CustomerResListViewModel customerResListViewModel;
        /// <summary>
        /// Filter for the not-yet-called tab; starts empty and is replaced only when a search
        /// message's query succeeds.
        /// </summary>
        SearchModel searchModel = new SearchModel();
        /// <summary>
        /// Filter for the called tab, replaced only by a successful DialedSearch message.
        /// </summary>
        SearchModel dialedSearchModel = new SearchModel();

        /// <summary>
        /// Takes the task id used to narrow every list query, passes the page title and a search
        /// icon label to the base page, then builds both tabs, their loading handlers and the
        /// message subscriptions.
        /// </summary>
        public MineCustomerResource(long? taskId)
            : base("客户资源", new Label { FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont", Text = IconfontEnum.Search })
        {
            TaskId = taskId;
            // Must run before the lines below, because they use the views it creates, such as
            // tabViewControl.
            InitializeComponent();
            // A tap on the back area leaves the page through OnTitleBarTapped, which also drops
            // the message subscriptions.
            backView.GestureRecognizers.Add(Tap(OnTitleBarTapped));
            // A tap on the search icon opens the search page for whichever tab is selected.
            extraView.GestureRecognizers.Add(Tap(OnSearchTapped));
            // Tab switches go to TabViewControl_PositionChanged, which loads the called tab the
            // first time it is shown.
            this.tabViewControl.PositionChanged += TabViewControl_PositionChanged;

            var tabHostView = new TabHostView();
            // The code below indexes ItemSource[0] and ItemSource[1], so Prepare must return at
            // least two tabs.
            this.tabViewControl.ItemSource = tabHostView.Prepare();

            // Read once here and captured by every handler in the constructor, so all of them
            // query for the same user.
            var userId = PersonalData.UserId;
            // Later requests for the called tab read dialedPageSize, not PageSize.
            dialedPageSize = PageSize;

            // RemainingItemsThreshold = 2 raises RemainingItemsThresholdReached when the user
            // scrolls within two items of the end of the loaded rows; with 20 rows loaded, that is
            // near row 18.
            this.collectionView = new CollectionView
            {
                IsGrouped = false,
                ItemTemplate = new DataTemplate(CreateTemplate),
                SelectionMode = SelectionMode.None,
                RemainingItemsThreshold = 2,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
            };

            // Wraps the list so a pull-down gesture raises Refreshing; IsRefreshing must be set
            // back to false by hand on every path.
            var refreshView = new RefreshView
            {
                CommandParameter = collectionView,
                RefreshColor = Color.White,
                Content = collectionView
            };
            //下拉刷新
            refreshView.Refreshing += async (s, a) =>
            {
                // Reset before the request so the refresh always reloads page 1 and a stale Total
                // cannot stop paging.
                pageIndex = 1;
                // If this refresh then fails, Total stays 0, so the scroll handler's count check
                // ends paging until a later load succeeds.
                Total = 0;
                // Stays null only on the paths that return early, so every line after the
                // try/catch may dereference it.
                BaseListResponseModel<CustomerResourceData> response = null;
                try
                {
                    // Offline, no request is sent and the current rows stay on screen.
                    if (!CommonHelper.CheckHasNetwork())
                    {
                        refreshView.IsRefreshing = false;
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }
                    // List kind 1 is the not-yet-called tab; the saved search model keeps a
                    // refresh inside the current search.
                    response = await ApiService.GetCustomerRess(userId, DialTaskTypeV.UnDialTask,
                        this.searchModel, this.Token, this.PageSize, this.pageIndex, TaskId);
                }
                catch (Exception ex)
                {
                    // The spinner is stopped before the exception handler is awaited, so the pull
                    // indicator does not hang while that handler runs.
                    refreshView.IsRefreshing = false;
                    await CommonHelper.HandleException(ex);
                    return;
                }
                // Every failure path below must also stop the refresh spinner, otherwise the pull
                // indicator stays visible.
                if (!response.IsSuccess)
                {
                    // Code 2000 carries a server message meant for the user, so it is shown as is.
                    if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        // The server text is shown as it is for this code; no session data is
                        // touched.
                        CommonHelper.ShortToast(response.Message);
                        refreshView.IsRefreshing = false;
                        return;
                    }
                    // Code 99999 means the login has lapsed; session data is cleared so the user
                    // must sign in again.
                    if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        refreshView.IsRefreshing = false;
                        // Clears session data after the toast, so the message still shows while
                        // the session ends.
                        CommonHelper.ClearSessionInfo();
                        return;
                    }
                    // Server messages containing this phrase are swapped for a generic busy notice
                    // instead of showing the raw text.
                    if (response.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast("系统正忙，请稍后再试");
                        refreshView.IsRefreshing = false;
                        return;
                    }
                    // Any other error code falls through to showing the server message as it is.
                    CommonHelper.ShortToast(response.Message);
                    refreshView.IsRefreshing = false;
                    return;
                }
                // A missing total from the server becomes 0, which makes the scroll handler treat
                // the list as complete.
                Total = response.Total.GetValueOrDefault();
                // A fresh collection replaces the old list, so rows from earlier pages are dropped
                // rather than merged.
                customerResListViewModel.Entries = new ObservableCollection<CustomerResourceData>(response.Data);
                // Binding the same collection the view model holds lets the scroll handler's cast
                // to IList find it and append to it.
                collectionView.ItemsSource = customerResListViewModel.Entries;
                // The tab header shows the server total, not the number of rows loaded so far.
                tabViewControl.ItemSource[0].HeaderText = "未拨资源(" + Total + ")";
                // Bumped only after success, so a failed refresh leaves pageIndex at 1 and the
                // next attempt asks for the first page again.
                pageIndex++;
                // Stopped last, after the rows, the header and the page index have all been
                // updated.
                refreshView.IsRefreshing = false;
            };

            //上拉加载
            collectionView.RemainingItemsThresholdReached += async (sender, e) =>
            {
                // The isAdding flag is shared with the called tab, so only one page load runs at a
                // time across both lists; every exit path below must reset it or paging stops for
                // good.
                if (!isAdding)
                {
                    // Set before any await, so a second threshold event raised during the request
                    // finds the flag set and does nothing.
                    isAdding = true;
                    // The cast only succeeds while ItemsSource is the view model's
                    // ObservableCollection; appended items then show at once because that
                    // collection raises change events.
                    var items = collectionView.ItemsSource as IList<CustomerResourceData>;
                    // An unset or empty source means no first page has loaded yet, so paging waits
                    // for a refresh, search or first load instead of asking for page two.
                    if (items == null || items.Count == 0)
                    {
                        // isDeleteItem is cleared together with isAdding here and on every other
                        // exit, so the one-short allowance lasts only one check.
                        isAdding = false;
                        isDeleteItem = false;
                        return;
                    }
                    // The loaded count reaching the server Total means every page is in; no
                    // further request is sent.
                    if (items.Count >= Total)
                    {
                        // Example: with Total 45 and 45 rows loaded, the check 45 >= 45 holds and
                        // the handler stops.
                        isAdding = false;
                        isDeleteItem = false;
                        return;
                    }
                    // After a lead leaves this list, the server total drops by one while the
                    // loaded count does not, so a list one short of Total is treated as complete
                    // rather than fetching a page that would skip a row.
                    if (isDeleteItem == true && items.Count >= Total - 1)
                    {
                        // Example: with Total 45 and 44 rows loaded after a removal, 44 >= 44
                        // holds and no extra page is fetched.
                        isAdding = false;
                        isDeleteItem = false;
                        return;
                    }

                    // The black mask blocks taps while a page loads; each return path below hides
                    // it again.
                    UserDialogs.Instance.ShowLoading("", MaskType.Black);
                    // Assigned inside the try so the exception path can return before it is read.
                    BaseListResponseModel<CustomerResourceData> response = null;
                    try
                    {
                        // On the offline path the loading mask is hidden and both flags are
                        // cleared before the toast, matching every other exit.
                        if (!CommonHelper.CheckHasNetwork())
                        {
                            UserDialogs.Instance.HideLoading();
                            isAdding = false;
                            isDeleteItem = false;
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                        // Uses the stored searchModel, so scrolling stays inside the last
                        // successful search.
                        response = await ApiService.GetCustomerRess(userId, DialTaskTypeV.UnDialTask,
                        this.searchModel, this.Token, this.PageSize, this.pageIndex, TaskId);
                    }
                    catch (Exception ex)
                    {
                        // An exception leaves pageIndex unchanged, so the next threshold event
                        // requests the same page again.
                        UserDialogs.Instance.HideLoading();
                        isAdding = false;
                        isDeleteItem = false;
                        await CommonHelper.HandleException(ex);
                        return;
                    }
                    if (!response.IsSuccess)
                    {
                        if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(response.Message);
                            isAdding = false;
                            isDeleteItem = false;
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            isAdding = false;
                            isDeleteItem = false;
                            UserDialogs.Instance.HideLoading();
                            // Session data is cleared only after the mask is hidden and the flags
                            // are reset.
                            CommonHelper.ClearSessionInfo();
                            return;
                        }
                        if (response.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            isAdding = false;
                            isDeleteItem = false;
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        // For any other error, pageIndex is not advanced, so the same page is
                        // tried again on the next scroll.
                        CommonHelper.ShortToast(response.Message);
                        isAdding = false;
                        isDeleteItem = false;
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    // Total is re-read on every page, so leads added or removed on the server
                    // meanwhile change when paging stops.
                    this.Total = response.Total.GetValueOrDefault();
                    // Each Add on the bound ObservableCollection raises a change, so the new rows
                    // show as they arrive.
                    foreach (var res in response.Data)
                    {
                        items.Add(res);
                    }
                    // The flags are reset before the header and page index change; this handler
                    // does not await after this point, so no other load can run in between.
                    isAdding = false;
                    isDeleteItem = false;
                    // The header always shows the server total, even when fewer rows are loaded.
                    tabViewControl.ItemSource[0].HeaderText = "未拨资源(" + Total + ")";
                    // pageIndex always holds the next page to request; after a first load of page
                    // 1 it is 2, so this call fetched page 2 and now points at page 3.
                    pageIndex++;
                    // The mask is hidden last, so taps stay blocked until the page index points at
                    // the next page.
                    UserDialogs.Instance.HideLoading();
                }
            };

            // Same settings as the first list, but rows come from CreateDialedTemplate, which
            // shows the last call time and marks the rows as called.
            this.dialedCollectionView = new CollectionView
            {
                IsGrouped = false,
                ItemTemplate = new DataTemplate(CreateDialedTemplate),
                SelectionMode = SelectionMode.None,
                RemainingItemsThreshold = 2,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
            };

            // Hosts the called list; its Refreshing handler uses only the dialed fields.
            var dialedRefreshView = new RefreshView
            {
                CommandParameter = collectionView,
                RefreshColor = Color.White,
                Content = dialedCollectionView
            };
            // Tab contents are assigned only after both refresh views exist; index 0 is the
            // not-yet-called tab and index 1 the called tab.
            tabViewControl.ItemSource[0].Content = refreshView;
            tabViewControl.ItemSource[1].Content = dialedRefreshView;
            //下拉刷新
            dialedRefreshView.Refreshing += async (s, a) =>
            {
                // The called tab keeps its own page index and total so paging here never disturbs
                // the other tab.
                dialedpageIndex = 1;
                dialedTotal = 0;
                // Null only on paths that return before it is read.
                BaseListResponseModel<CustomerResourceData> response = null;
                try
                {
                    // On the offline path the spinner stops and the page index and total have
                    // already been reset to 1 and 0.
                    if (!CommonHelper.CheckHasNetwork())
                    {
                        dialedRefreshView.IsRefreshing = false;
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }
                    // List kind 2 is the called tab, using its own search model and page size.
                    response = await ApiService.GetCustomerRess(userId, DialTaskTypeV.DialedTask,
                        this.dialedSearchModel, this.Token, this.dialedPageSize, this.dialedpageIndex, TaskId);
                }
                catch (Exception ex)
                {
                    // The spinner is stopped before the exception is handled, so the indicator
                    // does not stay up.
                    dialedRefreshView.IsRefreshing = false;
                    await CommonHelper.HandleException(ex);
                    return;
                }
                // Each error branch below stops dialedRefreshView, never the other tab's refresh
                // view.
                if (!response.IsSuccess)
                {
                    if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        CommonHelper.ShortToast(response.Message);
                        dialedRefreshView.IsRefreshing = false;
                        return;
                    }
                    if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        dialedRefreshView.IsRefreshing = false;
                        // Session data is cleared after the spinner stops, in the same order as
                        // the other tab.
                        CommonHelper.ClearSessionInfo();
                        return;
                    }
                    if (response.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast("系统正忙，请稍后再试");
                        dialedRefreshView.IsRefreshing = false;
                        return;
                    }
                    CommonHelper.ShortToast(response.Message);
                    dialedRefreshView.IsRefreshing = false;
                    return;
                }
                // A missing server total becomes 0, which makes the scroll handler stop paging the
                // called tab.
                dialedTotal = response.Total.GetValueOrDefault();
                // A new collection replaces the rows, so called-tab pages loaded earlier are
                // dropped.
                dialedCustomerResListViewModel.Entries = new ObservableCollection<CustomerResourceData>(response.Data);
                dialedCollectionView.ItemsSource = dialedCustomerResListViewModel.Entries;
                // Advanced before the header update; after a refresh it holds 2, the next page to
                // request.
                dialedpageIndex++;
                tabViewControl.ItemSource[1].HeaderText = "已拨资源(" + dialedTotal + ")";
                // Stopped last, once the rows, the total and the header are all in place.
                dialedRefreshView.IsRefreshing = false;
            };

            //上拉加载
            dialedCollectionView.RemainingItemsThresholdReached += async (sender, e) =>
            {
                // Uses the same shared isAdding flag as the other list, so a load on one tab
                // blocks paging on the other until it ends.
                if (!isAdding)
                {
                    // Set before the first await, so repeated threshold events during the request
                    // are ignored.
                    isAdding = true;
                    // Succeeds only while ItemsSource is the bound ObservableCollection; before
                    // the first load it is null and the handler returns.
                    var items = dialedCollectionView.ItemsSource as IList<CustomerResourceData>;
                    if (items == null || items.Count == 0)
                    {
                        isAdding = false;
                        isDeleteItem = false;
                        return;
                    }
                    // Example: with dialedTotal 30 and 30 rows loaded, 30 >= 30 holds and the
                    // handler stops.
                    if (items.Count >= dialedTotal)
                    {
                        isAdding = false;
                        isDeleteItem = false;
                        return;
                    }
                    // Same one-short allowance as the other tab, for a lead removed from this
                    // list.
                    if (isDeleteItem == true && items.Count >= dialedTotal - 1)
                    {
                        isAdding = false;
                        isDeleteItem = false;
                        return;
                    }
                    // The black mask blocks taps until one of the exits below hides it.
                    UserDialogs.Instance.ShowLoading("", MaskType.Black);
                    BaseListResponseModel<CustomerResourceData> response = null;
                    try
                    {
                        // Offline, the handler hides the mask and clears both flags without
                        // changing the page index.
                        if (!CommonHelper.CheckHasNetwork())
                        {
                            UserDialogs.Instance.HideLoading();
                            isAdding = false;
                            isDeleteItem = false;
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                        // Sends the called-tab filter, page size and page index, so paging stays
                        // inside the last successful search.
                        response =
                        await ApiService.GetCustomerRess(userId, DialTaskTypeV.DialedTask,
                        this.dialedSearchModel, this.Token, this.dialedPageSize, this.dialedpageIndex, TaskId);
                    }
                    catch (Exception ex)
                    {
                        // An exception leaves dialedpageIndex as it was, so the same page is
                        // requested on the next scroll.
                        UserDialogs.Instance.HideLoading();
                        isAdding = false;
                        isDeleteItem = false;
                        await CommonHelper.HandleException(ex);
                        return;
                    }
                    if (!response.IsSuccess)
                    {
                        if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(response.Message);
                            isAdding = false;
                            isDeleteItem = false;
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            isAdding = false;
                            isDeleteItem = false;
                            UserDialogs.Instance.HideLoading();
                            // Session data is cleared only after the flags are reset and the mask
                            // is hidden.
                            CommonHelper.ClearSessionInfo();
                            return;
                        }
                        if (response.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            isAdding = false;
                            isDeleteItem = false;
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        // For any other error the page index is kept, so the next scroll requests
                        // the same page again.
                        CommonHelper.ShortToast(response.Message);
                        isAdding = false;
                        isDeleteItem = false;
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    // Re-read on every page, so rows added or removed on the server meanwhile
                    // change when paging stops.
                    this.dialedTotal = response.Total.GetValueOrDefault();
                    // Items are appended to the bound collection and show at once.
                    foreach (var res in response.Data)
                    {
                        items.Add(res);
                    }
                    // Both flags are reset before the header and page index change; no await
                    // follows, so nothing can run in between.
                    isAdding = false;
                    isDeleteItem = false;
                    tabViewControl.ItemSource[1].HeaderText = "已拨资源(" + dialedTotal + ")";
                    // dialedpageIndex likewise always names the next page to fetch.
                    dialedpageIndex++;
                    // Hidden last, after dialedpageIndex points at the following page.
                    UserDialogs.Instance.HideLoading();
                }
            };

            // Both view models are created here with a null argument; the handlers and templates
            // above read them only when they run, after the constructor has finished.
            dialedCustomerResListViewModel = new CustomerResListViewModel(null);
            customerResListViewModel = new CustomerResListViewModel(null);

            // Search results for the not-yet-called tab come in through this message; the
            // subscription is released when leaving the page.
            MessagingCenter.Subscribe<CustomerResourceSearch, SearchModel>(this, "Search", async (sender, arg) =>
            {
                // The work is posted back to the main thread because it shows dialogs and touches
                // views.
                await Task.Run(() =>
                {
                    // await Task.Run completes once the work is queued to the main thread, not
                    // when the load finishes, so the subscriber returns before the list reloads.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The loading mask blocks taps while the search query runs.
                        UserDialogs.Instance.ShowLoading("", MaskType.Black);
                        // Paging restarts at page 1 for the new filter; pageIndex and Total are
                        // reset before the request.
                        pageIndex = 1;
                        Total = 0;
                        // Stays null only on paths that return before it is read.
                        BaseListResponseModel<CustomerResourceData> response = null;
                        try
                        {
                            // Offline, no request is sent; searchModel stays on the old filter and
                            // the rows stay as they were.
                            if (!CommonHelper.CheckHasNetwork())
                            {
                                UserDialogs.Instance.HideLoading();
                                CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                                return;
                            }
                            // Queries with arg, the incoming filter, not the stored searchModel,
                            // because the stored one changes only after success.
                            response = await ApiService.GetCustomerRess(userId, DialTaskTypeV.UnDialTask,
                                arg, this.Token, this.PageSize, this.pageIndex, TaskId);
                        }
                        catch (Exception ex)
                        {
                            // An exception keeps the previous filter and rows; only the page index
                            // and total have been reset.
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
                                // Session data is cleared after the mask is hidden, matching the
                                // other handlers.
                                CommonHelper.ClearSessionInfo();
                                return;
                            }
                            if (response.Message.Contains("出现错误"))
                            {
                                CommonHelper.ShortToast("系统正忙，请稍后再试");
                                UserDialogs.Instance.HideLoading();
                                return;
                            }
                            // Any other error shows the server message and leaves the old filter
                            // in place.
                            CommonHelper.ShortToast(response.Message);
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        // The empty-view text is set only after a search or edit; a zero total
                        // shows it, otherwise it is cleared.
                        Total = response.Total.GetValueOrDefault();
                        // Example: a search with no matches returns total 0, so the list shows the
                        // text 无数据 ("no data") instead of staying blank.
                        if (Total == 0)
                        {
                            collectionView.EmptyView = "无数据";
                        }
                        else
                        {
                            collectionView.EmptyView = null;
                        }
                        // The search model is stored only after success, so a failed search keeps
                        // the earlier filter for later refreshes and paging.
                        searchModel = arg;
                        // Search results replace the list instead of being appended, so earlier
                        // rows are dropped.
                        customerResListViewModel.Entries = new ObservableCollection<CustomerResourceData>(response.Data);
                        collectionView.ItemsSource = customerResListViewModel.Entries;
                        // The tab header shows the total for the new filter.
                        tabViewControl.ItemSource[0].HeaderText = "未拨资源(" + Total + ")";
                        // Set to 2 after the first page, so scrolling continues the search
                        // results.
                        pageIndex++;
                        // Hidden last, after the list, the header and the page index are all
                        // updated.
                        UserDialogs.Instance.HideLoading();
                    });
                });
            });

            // An edit page sends this message after a change; the list reloads from page 1 with
            // the current filter so edited rows show their new state.
            MessagingCenter.Subscribe<CustomerResourceEdit>(this, "Edit", async (sender) =>
            {
                // As with the search message, this await completes once the reload is queued to
                // the main thread.
                await Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Blocks taps while the list reloads after the edit.
                        UserDialogs.Instance.ShowLoading("", MaskType.Black);
                        // The edit reload always restarts from page 1, so rows loaded past the
                        // first page are dropped.
                        pageIndex = 1;
                        Total = 0;
                        BaseListResponseModel<CustomerResourceData> response = null;
                        try
                        {
                            // Offline, the reload stops with the old rows still shown.
                            if (!CommonHelper.CheckHasNetwork())
                            {
                                UserDialogs.Instance.HideLoading();
                                CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                                return;
                            }
                            // Uses the stored searchModel, so the list keeps the filter that was
                            // active before the edit page opened.
                            response = await ApiService.GetCustomerRess(userId, DialTaskTypeV.UnDialTask,
                                this.searchModel, this.Token, this.PageSize, this.pageIndex, TaskId);
                        }
                        catch (Exception ex)
                        {
                            // An exception leaves the old rows in place, although the page index
                            // and total were already reset.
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
                                // Session data is cleared after the mask is hidden.
                                CommonHelper.ClearSessionInfo();
                                return;
                            }
                            if (response.Message.Contains("出现错误"))
                            {
                                CommonHelper.ShortToast("系统正忙，请稍后再试");
                                UserDialogs.Instance.HideLoading();
                                return;
                            }
                            // Any other error shows the server message and stops the reload.
                            CommonHelper.ShortToast(response.Message);
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        // A missing total becomes 0 here, which also sets the empty-view text
                        // below.
                        Total = response.Total.GetValueOrDefault();
                        if (Total == 0)
                        {
                            collectionView.EmptyView = "无数据";
                        }
                        else
                        {
                            collectionView.EmptyView = null;
                        }
                        // A new collection replaces the list, so the edited row appears as the
                        // server now returns it.
                        customerResListViewModel.Entries = new ObservableCollection<CustomerResourceData>(response.Data);
                        collectionView.ItemsSource = customerResListViewModel.Entries;
                        // The header count follows the server total, so a lead that left this list
                        // after the edit lowers the count.
                        tabViewControl.ItemSource[0].HeaderText = "未拨资源(" + Total + ")";
                        // Points the scroll handler at page 2.
                        pageIndex++;
                        // The mask is hidden only after the reload is complete.
                        UserDialogs.Instance.HideLoading();
                    });
                });
            });

            // Search results for the called tab; arg becomes its filter only if the query
            // succeeds.
            MessagingCenter.Subscribe<CustomerResourceSearch, SearchModel>(this, "DialedSearch", async (sender, arg) =>
            {
                // Completes once the called-tab reload is queued; the work runs later on the main
                // thread.
                await Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Blocks taps while the called-tab search runs.
                        UserDialogs.Instance.ShowLoading("", MaskType.Black);
                        // Paging restarts at page 1 for the new called-tab filter.
                        dialedpageIndex = 1;
                        dialedTotal = 0;
                        BaseListResponseModel<CustomerResourceData> response = null;
                        try
                        {
                            // Offline, dialedSearchModel keeps the old filter and the rows stay as
                            // they were.
                            if (!CommonHelper.CheckHasNetwork())
                            {
                                UserDialogs.Instance.HideLoading();
                                CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                                return;
                            }
                            // Queries with the incoming filter and the called tab's page size and
                            // index.
                            response = await ApiService.GetCustomerRess(userId, DialTaskTypeV.DialedTask,
                                arg, this.Token, this.dialedPageSize, this.dialedpageIndex, TaskId);
                        }
                        catch (Exception ex)
                        {
                            // An exception keeps the old called-tab filter in place.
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
                                // Session data is cleared after the mask is hidden.
                                CommonHelper.ClearSessionInfo();
                                return;
                            }
                            if (response.Message.Contains("出现错误"))
                            {
                                CommonHelper.ShortToast("系统正忙，请稍后再试");
                                UserDialogs.Instance.HideLoading();
                                return;
                            }
                            // Any other error shows the server message and keeps the old filter.
                            CommonHelper.ShortToast(response.Message);
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        // Example: a total of 0 shows 无数据 ("no data"); any positive total clears
                        // the empty view.
                        dialedTotal = response.Total.GetValueOrDefault();
                        if (dialedTotal == 0)
                        {
                            dialedCollectionView.EmptyView = "无数据";
                        }
                        else
                        {
                            dialedCollectionView.EmptyView = null;
                        }
                        // Stored only here, after a successful query, so refresh and paging on the
                        // called tab use this filter from now on.
                        dialedSearchModel = arg;
                        // Results replace the called tab's rows instead of being appended.
                        dialedCustomerResListViewModel.Entries = new ObservableCollection<CustomerResourceData>(response.Data);
                        dialedCollectionView.ItemsSource = dialedCustomerResListViewModel.Entries;
                        // The called tab's header shows the total for the new filter.
                        tabViewControl.ItemSource[1].HeaderText = "已拨资源(" + dialedTotal + ")";
                        // Set to 2, so the next scroll on the called tab requests page 2.
                        dialedpageIndex++;
                        UserDialogs.Instance.HideLoading();
                    });
                });
            });

            // Reload of the called tab after an edit, keeping its current filter.
            MessagingCenter.Subscribe<CustomerResourceEdit>(this, "DialedEdit", async (sender) =>
            {
                // Completes as soon as the called-tab reload is queued to the main thread.
                await Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Blocks taps while the called tab reloads.
                        UserDialogs.Instance.ShowLoading("", MaskType.Black);
                        // Reload restarts at page 1 of the called tab.
                        dialedpageIndex = 1;
                        dialedTotal = 0;
                        BaseListResponseModel<CustomerResourceData> response = null;
                        try
                        {
                            // Offline, the called tab keeps its old rows.
                            if (!CommonHelper.CheckHasNetwork())
                            {
                                UserDialogs.Instance.HideLoading();
                                CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                                return;
                            }
                            // Keeps the called tab's current filter through the reload.
                            response = await ApiService.GetCustomerRess(userId, DialTaskTypeV.DialedTask,
                                this.dialedSearchModel, this.Token, this.dialedPageSize, this.dialedpageIndex, TaskId);
                        }
                        catch (Exception ex)
                        {
                            // An exception leaves the old rows in place.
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
                                // Session data is cleared after the mask is hidden.
                                CommonHelper.ClearSessionInfo();
                                return;
                            }
                            if (response.Message.Contains("出现错误"))
                            {
                                CommonHelper.ShortToast("系统正忙，请稍后再试");
                                UserDialogs.Instance.HideLoading();
                                return;
                            }
                            // Any other error shows the server message and ends the reload.
                            CommonHelper.ShortToast(response.Message);
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        // A missing total becomes 0 and shows the empty-view text.
                        dialedTotal = response.Total.GetValueOrDefault();
                        if (dialedTotal == 0)
                        {
                            dialedCollectionView.EmptyView = "无数据";
                        }
                        else
                        {
                            dialedCollectionView.EmptyView = null;
                        }
                        // Replaces the called tab's rows, so the edited item shows in its new
                        // state.
                        dialedCustomerResListViewModel.Entries = new ObservableCollection<CustomerResourceData>(response.Data);
                        dialedCollectionView.ItemsSource = dialedCustomerResListViewModel.Entries;
                        // Header count follows the new server total.
                        tabViewControl.ItemSource[1].HeaderText = "已拨资源(" + dialedTotal + ")";
                        // Points the called tab's paging at page 2.
                        dialedpageIndex++;
                        // Hidden last, after the reload is fully applied.
                        UserDialogs.Instance.HideLoading();
                    });
                });
            });
        }

        /// <summary>
        /// Only the first appearance loads data; coming back from edit or search pages relies on
        /// messages instead of reloading.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Skipped on later appearances; the list then changes only through refresh, scrolling
            // or the messages.
            if (isFirstTime == true)
            {
                // The black mask covers the page until one of the exits below hides it.
                UserDialogs.Instance.ShowLoading("", MaskType.Black);
                // Read here again, since this method does not share the constructor's local
                // variable.
                var userId = PersonalData.UserId;
                BaseListResponseModel<CustomerResourceData> response = null;
                try
                {
                    // Offline, no request is sent and the list stays empty until a
                    // pull-to-refresh.
                    if (!CommonHelper.CheckHasNetwork())
                    {
                        UserDialogs.Instance.HideLoading();
                        // isFirstTime is cleared on failure as well, so a failed first load is not
                        // retried on the next appearance; pull-to-refresh is then the way to
                        // reload.
                        isFirstTime = false;
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }
                    // Uses the initial searchModel, which is still empty unless a search succeeded
                    // before this ran.
                    response = await ApiService.GetCustomerRess(userId, DialTaskTypeV.UnDialTask,
                    this.searchModel, this.Token, this.PageSize, this.pageIndex, TaskId);
                }
                catch (Exception ex)
                {
                    // isFirstTime is cleared before the exception is handled.
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    await CommonHelper.HandleException(ex);
                    return;
                }
                if (!response.IsSuccess)
                {
                    if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        // The server text is shown as it is for this code.
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        return;
                    }

                    if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        UserDialogs.Instance.HideLoading();
                        // Session data is cleared after the mask is hidden.
                        CommonHelper.ClearSessionInfo();
                        isFirstTime = false;
                        return;
                    }

                    if (response.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast("系统正忙，请稍后再试");
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        return;
                    }

                    // Any other error shows the server message, ending the first load.
                    CommonHelper.ShortToast(response.Message);
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    return;
                }

                // A missing server total becomes 0, which also stops scroll paging.
                this.Total = response.Total.GetValueOrDefault();
                // Bound through the view model so the scroll handler can append to this same
                // collection.
                customerResListViewModel.Entries = new ObservableCollection<CustomerResourceData>(response.Data);
                collectionView.ItemsSource = customerResListViewModel.Entries;
                // Done before the header update so the next scroll fetch asks for page 2.
                this.pageIndex++;
                // The first tab's header shows the server total, not the row count.
                tabViewControl.ItemSource[0].HeaderText = "未拨资源(" + Total + ")";
                UserDialogs.Instance.HideLoading();
                // Cleared only after everything is in place, so a later appearance never reloads.
                isFirstTime = false;
            }
            // On the first appearance this runs only after the awaited load has finished.
            base.OnAppearing();
        }

        /// <summary>
        /// Subscriptions are released on hardware back so a popped page no longer reacts to search
        /// or edit messages.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //释放监听事件
            MessagingCenter.Unsubscribe<CustomerResourceSearch, SearchModel>(this, "Search");
            // Each of the four subscriptions made in the constructor is removed with the same
            // sender type and message name used to subscribe.
            MessagingCenter.Unsubscribe<CustomerResourceSearch, SearchModel>(this, "DialedSearch");
            MessagingCenter.Unsubscribe<CustomerResourceEdit>(this, "Edit");
            MessagingCenter.Unsubscribe<CustomerResourceEdit>(this, "DialedEdit");
            // Returns the base result, so the default back handling still decides whether the page
            // closes.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The called tab loads lazily on its first selection; the first tab needs nothing here
        /// because OnAppearing fills it.
        /// </summary>
        async void TabViewControl_PositionChanged(object sender, Xam.Plugin.TabView.PositionChangedEventArgs e)
        {
            // Only the newly selected tab index matters; the previous position is not read.
            switch (e.NewPosition)
            {
                // Nothing is needed for the first tab because OnAppearing has already filled it.
                case 0:

                    break;
                case 1:
                    //第一次访问已拨资源，查询数据
                    if (isDialedFirstTime == true)
                    {
                        // The mask blocks taps while the called tab's first page loads.
                        UserDialogs.Instance.ShowLoading("", MaskType.Black);
                        // Read again here, since this handler does not share the constructor's
                        // variable.
                        var userId = PersonalData.UserId;
                        // Stays null only on paths that leave the switch before reading it.
                        BaseListResponseModel<CustomerResourceData> dialedResponse = null;
                        try
                        {
                            if (!CommonHelper.CheckHasNetwork())
                            {
                                UserDialogs.Instance.HideLoading();
                                // Cleared on every exit, so a failed first fetch is not retried on
                                // later tab switches; pull-to-refresh then reloads.
                                isDialedFirstTime = false;
                                CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                                // break leaves the switch and so ends the handler, acting like
                                // return here.
                                break;
                            }
                            // Uses the called tab's filter, page size and page index, which are 1
                            // and an empty filter unless a message has already changed them.
                            dialedResponse = await ApiService.GetCustomerRess(userId, DialTaskTypeV.DialedTask,
                            this.dialedSearchModel, this.Token, this.dialedPageSize, this.dialedpageIndex, TaskId);
                        }
                        catch (Exception ex)
                        {
                            // Cleared before the exception handler runs, so the failed fetch is
                            // not retried on the next switch.
                            UserDialogs.Instance.HideLoading();
                            isDialedFirstTime = false;
                            await CommonHelper.HandleException(ex);
                            break;
                        }

                        // Each error branch below hides the mask and clears isDialedFirstTime
                        // before leaving the switch.
                        if (!dialedResponse.IsSuccess)
                        {
                            if (dialedResponse.ErrorCode == ResponseCodeEnum.ErrorCode)
                            {
                                // The server message is shown as it is for this code.
                                CommonHelper.ShortToast(dialedResponse.Message);
                                UserDialogs.Instance.HideLoading();
                                isDialedFirstTime = false;
                                break;
                            }

                            if (dialedResponse.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                            {
                                CommonHelper.ShortToast("登录状态失效，请重新登录");
                                UserDialogs.Instance.HideLoading();
                                // Session data is cleared after the mask is hidden.
                                CommonHelper.ClearSessionInfo();
                                isDialedFirstTime = false;
                                break;
                            }

                            if (dialedResponse.Message.Contains("出现错误"))
                            {
                                CommonHelper.ShortToast("系统正忙，请稍后再试");
                                UserDialogs.Instance.HideLoading();
                                isDialedFirstTime = false;
                                break;
                            }

                            // Any other error shows the server message and leaves the called list
                            // empty.
                            CommonHelper.ShortToast(dialedResponse.Message);
                            UserDialogs.Instance.HideLoading();
                            isDialedFirstTime = false;
                            break;
                        }

                        // A missing total becomes 0, which stops scroll paging on the called tab.
                        this.dialedTotal = dialedResponse.Total.GetValueOrDefault();
                        // Bound through the view model so the called tab's scroll handler can
                        // append to it.
                        dialedCustomerResListViewModel.Entries = new ObservableCollection<CustomerResourceData>(dialedResponse.Data);
                        dialedCollectionView.ItemsSource = dialedCustomerResListViewModel.Entries;
                        // Now holds 2, so the next scroll on the called tab requests page 2.
                        this.dialedpageIndex++;
                        // Header shows the called tab's server total.
                        this.tabViewControl.ItemSource[1].HeaderText = "已拨资源(" + dialedTotal + ")";
                        UserDialogs.Instance.HideLoading();
                        // Cleared last, so later switches to this tab do not reload it.
                        isDialedFirstTime = false;
                    }
                    // Later selections of the called tab fall through to here without a request.
                    break;
            }
        }

        /// <summary>
        /// Template factory for the not-yet-called list.
        /// </summary>
        object CreateTemplate()
        {
            // Builds a row for the not-yet-called list; the false flag shows the assignment time
            // and tells the edit page the item came from this list.
            return CreateTemplate(customerResListViewModel, false);
        }

        /// <summary>
        /// Template factory for the called list; the flag swaps the time row and tells the edit
        /// page which list the item came from.
        /// </summary>
        object CreateDialedTemplate()
        {
            // Builds a row for the called list with the flag set to true.
            return CreateTemplate(dialedCustomerResListViewModel, true);
        }

        /// <summary>
        /// Builds one list row: a detail grid that opens the edit page on tap, a divider, then four
        /// action buttons. Handlers read the row's item from the tapped view's BindingContext, so
        /// they always act on the row shown.
        /// </summary>
        object CreateTemplate(CustomerResListViewModel dataSource, bool isDialed)
        {
            // Each detail row pairs a fixed title label with a value label bound to a property of
            // the row's item.
            var companyNameTitle = new Label
            {
                Text = "公司名称",
                FontSize = 14
            };

            // The value column is end-aligned and bold, so the company name stands out from the
            // other rows.
            var companyNameValue = new Label
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End
            };

            // Bindings resolve against the row's BindingContext, which the CollectionView sets to
            // each CustomerResourceData item.
            companyNameValue.SetBinding(Label.TextProperty, "CompanyName");

            var cityTitle = new Label
            {
                Text = "城市",
                FontSize = 14,
            };

            var cityValue = new Label
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.End
            };

            // ProCityName supplies the city text.
            cityValue.SetBinding(Label.TextProperty, "ProCityName");


            var contactTitle = new Label
            {
                Text = "联系人",
                FontSize = 14,
            };

            var contactValue = new Label
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.End
            };

            // ContractName supplies the contact name.
            contactValue.SetBinding(Label.TextProperty, "ContractName");

            var tagTitle = new Label
            {
                Text = "资源状态",
                FontSize = 14,
            };

            var tagValue = new Label
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.End
            };

            // Bound to TagsName, the field the status buttons below set together with Tags.
            tagValue.SetBinding(Label.TextProperty, "TagsName");

            // Its text is filled in below according to isDialed.
            var subTitle = new Label
            {
                FontSize = 14,
            };

            var subValue = new Label
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.End
            };

            // Called rows show the last call time, others the time the lead was assigned; both go
            // through the same date converter.
            if (isDialed)
            {
                subTitle.Text = "上次拨打";
                // LastDialedTime is formatted through TimeConverter with the parameter "date".
                subValue.SetBinding(Label.TextProperty, new Binding("LastDialedTime",
                                    converter: new TimeConverter(),
                                    converterParameter: "date"));
            }
            else
            {
                subTitle.Text = "分配时间";
                // SubTime goes through the same converter and parameter, so both lists format
                // their times alike.
                subValue.SetBinding(Label.TextProperty, new Binding("SubTime",
                                    converter: new TimeConverter(),
                                    converterParameter: "date"));
            }

            // Title for the owner row.
            var ownLabel = new Label
            {
                Text = "所属人",
                FontSize = 14,
            };

            //所属人
            var ownValue = new Label
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.End
            };

            // OwnUserName supplies the owner's name.
            ownValue.SetBinding(Label.TextProperty, "OwnUserName");

            // Outer grid with three auto-height rows: the detail block, a divider and the action
            // buttons.
            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },new RowDefinition { Height = GridLength.Auto },new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
                RowSpacing = 0,
                BackgroundColor = Color.White
            };

            // Six auto-height rows of title and value; titles take only the width they need and
            // values fill the rest.
            var subContentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },new RowDefinition { Height = GridLength.Auto },new RowDefinition { Height = GridLength.Auto },new RowDefinition { Height = GridLength.Auto },new RowDefinition { Height = GridLength.Auto },new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
                RowSpacing = 10,
                Padding=new Thickness(16,0,16,0),
            };

            // One row of four equal columns, one per action button.
            var opGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition()
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
                ColumnSpacing = 0
            };


            // Icon glyphs come from a custom icon font set in GetOpStackLayout.
            var callStackLayout = GetOpStackLayout(IconfontEnum.Op1_Phone, "打电话");
            // Button that sets the lead to pending.
            var waiteStackLayout = GetOpStackLayout(IconfontEnum.Op1_Determin, "设待定");
            // Button that sets the lead to valid.
            var validStackLayout = GetOpStackLayout(IconfontEnum.Op1_Convert, "设有效");
            // Button that sets the lead to invalid.
            var invalidStackLayout = GetOpStackLayout(IconfontEnum.Op1_Invalid, "设无效");
            // Handles the call button; the recognizer is attached to callStackLayout further down.
            var callTapGesture = new TapGestureRecognizer();
            callTapGesture.Tapped += async (sender, args) =>
            {
                // The item comes from the tapped layout's binding context, which the
                // CollectionView sets for each row.
                var currentItem = (CustomerResourceData)((StackLayout)sender).BindingContext;
                // Both start empty, so a lead with no numbers is caught by the empty check below.
                string phone = string.Empty;
                string pseudoPhone = string.Empty;

                // Phone A is preferred; phone B is used only when A is empty, and its pseudo
                // number is taken with it.
                if (!string.IsNullOrEmpty(currentItem.ContractPhoneA))
                {
                    phone = currentItem.ContractPhoneA;
                    pseudoPhone = currentItem.PseudoContractPhoneA;
                }
                else if (!string.IsNullOrEmpty(currentItem.ContractPhoneB))
                {
                    phone = currentItem.ContractPhoneB;
                    pseudoPhone = currentItem.PseudoContractPhoneB;
                }

                // No usable number on either field stops the call before any permission request or
                // network use.
                if (string.IsNullOrEmpty(phone))
                {
                    CommonHelper.ShortToast("被叫号码有误，无法拨打");
                    return;
                }

                // Any value other than "1" or "2" leaves the handler without placing a call.
                var callSetting = SettingsHelper.CallSetting;
                // Setting "1" routes the call through the call centre; "2" dials directly from the
                // device.
                if (callSetting == "1")
                {
                    // Contacts permission is needed because the number the call centre returns is
                    // saved as a temporary contact.
                    var contactPermissionStatus =
                    await CrossPermissions.Current.RequestPermissionsAsync(Permission.Contacts);
                    // The request result is a dictionary keyed by permission, so the contacts
                    // entry is read from it.
                    if (contactPermissionStatus[Permission.Contacts] != PermissionStatus.Granted)
                    {
                        TelmeVia.Helpers.CommonHelper.ShortToast("请先授予通讯录的权限");
                        return;
                    }

                    // Stays null only on paths that return before it is read.
                    BaseResponseModel<string> responseData = null;
                    try
                    {
                        // Offline, nothing is requested and no contact is saved.
                        if (!CommonHelper.CheckHasNetwork())
                        {
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                        // The call centre is asked to place the call, and the number it returns is
                        // what gets saved below.
                        responseData = await ApiService.InvokeCallCenter(currentItem.Id, phone, CallType.CustomrResource, Token);
                    }
                    catch (Exception ex)
                    {
                        // An exception stops the call before any contact is saved.
                        await CommonHelper.HandleException(ex);
                        return;
                    }
                    // Each error branch below ends the call attempt without saving a contact or
                    // opening the calling page.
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
                            // Session data is cleared after the toast.
                            CommonHelper.ClearSessionInfo();
                            return;
                        }
                        if (responseData.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            return;
                        }
                        // Any other error shows the server message as it is.
                        CommonHelper.ShortToast(responseData.Message);
                        return;
                    }

                    //创建临时联系人
                    await DependencyService.Get<IUserContactsService>().AddContact(PersonalData.CompanyName,
                                                                                    responseData.Data);
                    // Skips pushing a second calling page when one is already on top of the modal
                    // stack, for example after a double tap.
                    if (Navigation.ModalStack.Count == 0 || Navigation.ModalStack.Last().GetType() != typeof(CallingPage))
                    {
                        // The calling page is given the pseudo number, not the real one.
                        await Navigation.PushModalAsync(new CallingPage(pseudoPhone, currentItem.Id, CallType.CustomrResource), false);
                    }
                    // Returns here, so the direct-dial branch is never reached for setting "1".
                    return;
                }
                else if (callSetting == "2")
                {
                    // On Android the user confirms and phone permission is checked before
                    // dialling; other platforms dial at once.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // The confirm dialog shows the real number, not the pseudo one.
                        var config = new ConfirmConfig()
                        {
                            Message = $"确定要拨打:{phone}吗?",
                            OkText = "确定",
                            CancelText = "取消"
                        };
                        // A cancelled confirmation ends the handler without a call or a permission
                        // request.
                        var confirmResult = await UserDialogs.Instance.ConfirmAsync(config);
                        if (confirmResult == true)
                        {
                            // Phone permission is checked first and requested only when not
                            // already granted.
                            var callPermissionsStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);
                            if (callPermissionsStatus != PermissionStatus.Granted)
                            {
                                callPermissionsStatus = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Phone))[Permission.Phone];
                            }
                            // The call is placed only once the permission is granted.
                            if (callPermissionsStatus == PermissionStatus.Granted)
                            {
                                DependencyService.Get<IPhoneCallService>().MakeQuickCall(phone);
                            }
                            else if (callPermissionsStatus != PermissionStatus.Unknown)
                            {
                                CommonHelper.ShortToast("请先授予拨打电话的权限");
                                return;
                            }
                        }
                    }
                    else
                    {
                        // On other platforms the call is placed without confirmation or a
                        // permission check.
                        DependencyService.Get<IPhoneCallService>().MakeQuickCall(phone);
                    }
                }
            };

            // Handles the pending button; the recognizer is attached to waiteStackLayout further
            // down.
            var waiteTapGesture = new TapGestureRecognizer();
            waiteTapGesture.Tapped += async (sender, args) =>
            {
                // Taps less than 1000 ms after the previous one are ignored; lastClickTime is
                // shared by the pending, valid and invalid buttons on every row.
                if (lastClickTime != null)
                {
                    var timeSpan = DateTime.Now.Subtract((DateTime)lastClickTime).TotalMilliseconds;
                    if (timeSpan < 1000)
                        return;
                }
                // Stamped before the state checks, so even a rejected tap starts the 1000 ms
                // window; a tap on another button 600 ms later is ignored.
                lastClickTime = DateTime.Now;
                // The item is read from the tapped layout's binding context, so the change applies
                // to the row that was tapped.
                var currentItem = (CustomerResourceData)((StackLayout)sender).BindingContext;
                // Tags 3 is pending, 1 valid and 2 invalid, matching the names written below; a
                // valid lead cannot be set back to pending.
                if (currentItem.Tags == 3)
                {
                    CommonHelper.ShortToast("当前资源的状态已为待定");
                    return;
                }
                if (currentItem.Tags == 1)
                {
                    CommonHelper.ShortToast("当前资源的状态已为有效，无法更改");
                    return;
                }
                var config = new ConfirmConfig()
                {
                    Message = $"确定要将当前资源的状态设置为待定吗?",
                    OkText = "确定",
                    CancelText = "取消"
                };
                // Cancelling leaves the item untouched and sends nothing.
                var confirmResult = await UserDialogs.Instance.ConfirmAsync(config);
                if (confirmResult == true)
                {
                    // The mask blocks further taps until every exit below hides it.
                    UserDialogs.Instance.ShowLoading("", MaskType.Black);
                    // The old tag is kept so the optimistic change below can be rolled back on any
                    // failure.
                    var oldTag = currentItem.Tags;
                    var oldTagName = currentItem.TagsName;
                    // Set before the request because UpdateCustomerResource sends the whole item,
                    // so the new tag must already be on it.
                    currentItem.Tags = 3;
                    currentItem.TagsName = "待定";
                    BaseResponseModel<string> data = null;
                    try
                    {
                        if (!CommonHelper.CheckHasNetwork())
                        {
                            UserDialogs.Instance.HideLoading();
                            currentItem.Tags = oldTag;
                            currentItem.TagsName = oldTagName;
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                        // The request carries the item already set to pending.
                        data = await ApiService.UpdateCustomerResource(currentItem, Token);
                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.HideLoading();
                        currentItem.Tags = oldTag;
                        currentItem.TagsName = oldTagName;
                        await CommonHelper.HandleException(ex);
                        return;
                    }
                    // Every failure path restores the old tag and name before reporting, so the
                    // row never shows a state the server refused.
                    if (!data.IsSuccess)
                    {
                        currentItem.Tags = oldTag;
                        currentItem.TagsName = oldTagName;
                        if (data.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            // The tag has already been rolled back before this toast.
                            CommonHelper.ShortToast(data.Message);
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        if (data.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            UserDialogs.Instance.HideLoading();
                            // The tag is rolled back, then the mask is hidden and the session is
                            // cleared.
                            CommonHelper.ClearSessionInfo();
                            return;
                        }
                        if (data.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        // Any other error shows the server message after the rollback.
                        CommonHelper.ShortToast(data.Message);
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    if (data.IsSuccess)
                    {
                        // On success the server message is shown and the new tag stays on the
                        // item.
                        CommonHelper.ShortToast(data.Message);
                    }
                    // Reached only on success, since every failure path returns earlier.
                    UserDialogs.Instance.HideLoading();
                }
            };

            // Handles the valid button; the recognizer is attached to validStackLayout further
            // down.
            var validTapGesture = new TapGestureRecognizer();
            validTapGesture.Tapped += async (sender, args) =>
            {
                // Shares lastClickTime with the pending and invalid buttons, so a tap within 1000
                // ms of any of them is dropped.
                if (lastClickTime != null)
                {
                    var timeSpan = DateTime.Now.Subtract((DateTime)lastClickTime).TotalMilliseconds;
                    if (timeSpan < 1000)
                        return;
                }
                // Stamped before the state check, so a rejected tap still starts the window.
                lastClickTime = DateTime.Now;
                // The target row comes from the tapped layout's binding context.
                var currentItem = (CustomerResourceData)((StackLayout)sender).BindingContext;
                // Any state except valid may be promoted to valid.
                if (currentItem.Tags == 1)
                {
                    CommonHelper.ShortToast("当前资源的状态已为有效");
                    return;
                }
                var config = new ConfirmConfig()
                {
                    Message = $"确定要将当前资源的状态设置为有效吗?",
                    OkText = "确定",
                    CancelText = "取消"
                };
                // Cancelling leaves the item as it was.
                var confirmResult = await UserDialogs.Instance.ConfirmAsync(config);
                if (confirmResult == true)
                {
                    UserDialogs.Instance.ShowLoading("", MaskType.Black);
                    // Kept so every failure path below can restore the previous state.
                    var oldTag = currentItem.Tags;
                    var oldTagName = currentItem.TagsName;
                    // Set to valid before the request, because UpdateCustomerResource sends the
                    // whole item.
                    currentItem.Tags = 1;
                    currentItem.TagsName = "有效";
                    BaseResponseModel<string> data = null;
                    try
                    {
                        // Offline, the old tag and name are restored and nothing is sent.
                        if (!CommonHelper.CheckHasNetwork())
                        {
                            UserDialogs.Instance.HideLoading();
                            currentItem.Tags = oldTag;
                            currentItem.TagsName = oldTagName;
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                        // The request carries the item already set to valid.
                        data = await ApiService.UpdateCustomerResource(currentItem, Token);
                    }
                    catch (Exception ex)
                    {
                        // On an exception the mask is hidden and the tag restored before the
                        // exception is handled.
                        UserDialogs.Instance.HideLoading();
                        currentItem.Tags = oldTag;
                        currentItem.TagsName = oldTagName;
                        await CommonHelper.HandleException(ex);
                        return;
                    }
                    if (!data.IsSuccess)
                    {
                        // Rolled back before any message is shown, so the row never keeps a state
                        // the server refused.
                        currentItem.Tags = oldTag;
                        currentItem.TagsName = oldTagName;
                        if (data.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(data.Message);
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        if (data.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            UserDialogs.Instance.HideLoading();
                            // Session data is cleared after the rollback and after the mask is
                            // hidden.
                            CommonHelper.ClearSessionInfo();
                            return;
                        }
                        if (data.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        // Any other error shows the server message after the rollback.
                        CommonHelper.ShortToast(data.Message);
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    if (data.IsSuccess)
                    {
                        // On success the server message is shown and the valid tag stays on the
                        // item.
                        CommonHelper.ShortToast(data.Message);
                    }
                    // Reached only on success.
                    UserDialogs.Instance.HideLoading();
                }
            };

            // Handles the invalid button; the recognizer is attached to invalidStackLayout further
            // down.
            var invalidTapGesture = new TapGestureRecognizer();
            invalidTapGesture.Tapped += async (sender, args) =>
            {
                // Shares the same 1000 ms throttle as the other status buttons.
                if (lastClickTime != null)
                {
                    var timeSpan = DateTime.Now.Subtract((DateTime)lastClickTime).TotalMilliseconds;
                    if (timeSpan < 1000)
                        return;
                }
                // Stamped before the state checks, so rejected taps also start the window.
                lastClickTime = DateTime.Now;
                // The target row comes from the tapped layout's binding context.
                var currentItem = (CustomerResourceData)((StackLayout)sender).BindingContext;
                if (currentItem.Tags == 2)
                {
                    CommonHelper.ShortToast("当前资源的状态已为无效");
                    return;
                }
                // Once valid, a lead cannot be marked invalid.
                if (currentItem.Tags == 1)
                {
                    CommonHelper.ShortToast("当前资源的状态已为有效，无法更改");
                    return;
                }
                var config = new ConfirmConfig()
                {
                    Message = $"确定要将当前资源的状态设置为无效吗?",
                    OkText = "确定",
                    CancelText = "取消"
                };
                // Cancelling leaves the item untouched.
                var confirmResult = await UserDialogs.Instance.ConfirmAsync(config);
                if (confirmResult == true)
                {
                    UserDialogs.Instance.ShowLoading("", MaskType.Black);
                    // Kept so any failure can restore the previous state.
                    var oldTag = currentItem.Tags;
                    var oldTagName = currentItem.TagsName;
                    // Set to invalid before the request, since the whole item is sent.
                    currentItem.Tags = 2;
                    currentItem.TagsName = "无效";
                    BaseResponseModel<string> data = null;
                    try
                    {
                        // Offline, the old tag and name are restored and nothing is sent.
                        if (!CommonHelper.CheckHasNetwork())
                        {
                            UserDialogs.Instance.HideLoading();
                            currentItem.Tags = oldTag;
                            currentItem.TagsName = oldTagName;
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                        // The request carries the item already marked invalid.
                        data = await ApiService.UpdateCustomerResource(currentItem, Token);
                    }
                    catch (Exception ex)
                    {
                        // On an exception the mask is hidden and the state restored before the
                        // exception is handled.
                        UserDialogs.Instance.HideLoading();
                        currentItem.Tags = oldTag;
                        currentItem.TagsName = oldTagName;
                        await CommonHelper.HandleException(ex);
                        return;
                    }
                    if (!data.IsSuccess)
                    {
                        // Rolled back before any message is shown.
                        currentItem.Tags = oldTag;
                        currentItem.TagsName = oldTagName;
                        if (data.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            CommonHelper.ShortToast(data.Message);
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        if (data.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            CommonHelper.ShortToast("登录状态失效，请重新登录");
                            UserDialogs.Instance.HideLoading();
                            // Session data is cleared after the rollback.
                            CommonHelper.ClearSessionInfo();
                            return;
                        }
                        if (data.Message.Contains("出现错误"))
                        {
                            CommonHelper.ShortToast("系统正忙，请稍后再试");
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        // Any other error shows the server message after the rollback.
                        CommonHelper.ShortToast(data.Message);
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    if (data.IsSuccess)
                    {
                        // On success the invalid tag stays on the item and the server message is
                        // shown.
                        CommonHelper.ShortToast(data.Message);
                    }
                    // Reached only on success.
                    UserDialogs.Instance.HideLoading();
                }
            };

            // Each recognizer goes on its own layout, whose BindingContext is the row item the
            // handler casts.
            callStackLayout.GestureRecognizers.Add(callTapGesture);
            validStackLayout.GestureRecognizers.Add(validTapGesture);
            invalidStackLayout.GestureRecognizers.Add(invalidTapGesture);
            waiteStackLayout.GestureRecognizers.Add(waiteTapGesture);

            // Columns run call, pending, valid, invalid, whatever order the children are added in.
            opGrid.Children.Add(callStackLayout, 0, 0);
            opGrid.Children.Add(validStackLayout, 2, 0);
            opGrid.Children.Add(invalidStackLayout, 3, 0);
            opGrid.Children.Add(waiteStackLayout, 1, 0);

            // Row order from top to bottom: company, city, contact, time, owner, status.
            subContentGrid.Children.Add(companyNameTitle, 0, 0);
            subContentGrid.Children.Add(companyNameValue, 1, 0);
            subContentGrid.Children.Add(cityTitle, 0, 1);
            subContentGrid.Children.Add(cityValue, 1, 1);
            subContentGrid.Children.Add(contactTitle, 0, 2);
            subContentGrid.Children.Add(contactValue, 1, 2);
            subContentGrid.Children.Add(subTitle, 0, 3);
            subContentGrid.Children.Add(subValue, 1, 3);
            subContentGrid.Children.Add(ownLabel, 0, 4);
            subContentGrid.Children.Add(ownValue, 1, 4);
            subContentGrid.Children.Add(tagTitle, 0, 5);
            subContentGrid.Children.Add(tagValue, 1, 5);

            // Handles taps on the detail block, which open the edit page for the row's item.
            var contentGridTapGesture = new TapGestureRecognizer();
            // The second parameter is an event-args value that happens to be named async.
            contentGridTapGesture.Tapped += async (sender, async) =>
            {
                // The cast requires the sender to be the Grid the recognizer is attached to.
                var currentItem = (CustomerResourceData)((Grid)sender).BindingContext;
                // Guards against pushing a second edit page when one is already on top of the
                // stack.
                if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(CustomerResourceEdit))
                {
                    // isDialed tells the edit page which list the item came from.
                    await Navigation.PushAsync(new CustomerResourceEdit(currentItem, isDialed));
                }
            };
            // Attached to the outer grid, which holds the details, the divider and the buttons.
            contentGrid.GestureRecognizers.Add(contentGridTapGesture);
            contentGrid.Children.Add(subContentGrid, 0, 0);
            // One-pixel divider in the separator colour, with 10 units of space above it.
            contentGrid.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex(ColorEnum.SeparatorColor),
                Margin = new Thickness(0, 10, 0, 0)
            }, 0, 1);
            // The action buttons sit in the last row, below the divider.
            contentGrid.Children.Add(opGrid, 0, 2);

            // The row's root view; the outer grid is its only child.
            return new StackLayout
            {
                Children = { contentGrid },
                Spacing = 0
            };
        }

        /// <summary>
        /// Builds an action button from an icon glyph and a caption, with the icon right-aligned
        /// against the text.
        /// </summary>
        StackLayout GetOpStackLayout(string iconfont, string op)
        {
            // Horizontal, with zero spacing so the icon and caption sit side by side.
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = new Thickness(0, 10, 0, 10),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Android names the font by file and family, other platforms by family alone.
            var iconFontLabel = new Label
            {
                FontFamily = Device.RuntimePlatform == Device.Android ?
                            "iconfont.ttf#iconfont" : "iconfont",
                Text = iconfont,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromHex(ColorEnum.NormalOpColor)
            };

            // Both labels fill and expand, so each takes half the button; the end-aligned icon and
            // the start-aligned caption meet at the centre.
            var opLabel = new Label
            {
                Text = op,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromHex(ColorEnum.NormalOpColor)
            };

            stackLayout.Children.Add(iconFontLabel);
            stackLayout.Children.Add(opLabel);

            // The caller attaches a tap recognizer to this layout.
            return stackLayout;
        }

        /// <summary>
        /// Handles the back area in the title bar; it drops the subscriptions and pops the page.
        /// </summary>
        async void OnTitleBarTapped(object sender, EventArgs args)
        {
            // Acts only when this page is on top, so a second tap during navigation does not pop
            // another page.
            if (Navigation.NavigationStack.Count != 0 && Navigation.NavigationStack.Last().GetType()
                                                == typeof(MineCustomerResource))
            {
                //释放监听事件
                MessagingCenter.Unsubscribe<CustomerResourceSearch, SearchModel>(this, "Search");
                MessagingCenter.Unsubscribe<CustomerResourceSearch, SearchModel>(this, "DialedSearch");
                MessagingCenter.Unsubscribe<CustomerResourceEdit>(this, "Edit");
                MessagingCenter.Unsubscribe<CustomerResourceEdit>(this, "DialedEdit");
                // The page is popped only after the subscriptions are gone.
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Opens the search page without unsubscribing, since this page stays on the stack and must
        /// still receive the search result messages.
        /// </summary>
        async void OnSearchTapped(object sender, EventArgs args)
        {
            // Tab index 0 opens search for the not-yet-called list; any other index opens it for
            // the called list.
            await Navigation.PushAsync(
                new CustomerResourceSearch(this.tabViewControl.SelectedTabIndex == 0 ? false : true));
        }
    }
}

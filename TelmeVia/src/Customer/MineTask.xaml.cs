/*
 * Shows the signed-in user's task list as a searchable, pull-to-refresh, endlessly scrolling list
 * of task rows with per-status counts, and opens a task's customer resources on tap. The
 * constructor builds the whole view tree in code and wires four loaders: first appearance, search
 * submit, pull-to-refresh and scroll-to-end paging. Each one calls the same paged API with the
 * user id, a key, the token, PageSize and pageIndex, then handles failures through the same
 * four-way branch on the response. They share pageIndex, Total and the collection bound to the
 * list. The first three reset or start the list and advance pageIndex, and paging appends to that
 * same collection.
 */
using Acr.UserDialogs;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelmeVia.Utilities.Enum;
namespace TelmeVia.Customer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MineTask : CustomControl.CustomContentPage
    {
        /// <summary>
        /// Lets OnAppearing load the first page once per page instance. It is cleared on every exit
        /// path, failed or not, so coming back to the page never reloads; the user must refresh or
        /// search instead.
        /// </summary>
        bool isFirstTime = true;
        /// <summary>
        /// Created here rather than in the constructor so the constructor's handlers and
        /// OnAppearing all reach the same list view and its ItemsSource.
        /// </summary>
        CollectionView collectionView = new CollectionView();
        ViewModel.TaskDataListViewModel TaskDataListViewModel = new ViewModel.TaskDataListViewModel(null);
        /// <summary>
        /// Guard flag for scroll paging. The threshold event can fire again while a page request is
        /// still awaiting, and this stops a second request for the same pageIndex. Every exit path
        /// of that handler must clear it, or paging stops for good.
        /// </summary>
        bool isAdding = false;
        public MineTask() : base("我的任务")
        {            
            // Back button pops only when this page is on top of the stack. A second quick tap,
            // made after the first pop has landed, then finds another page on top and does nothing
            // instead of popping a further page. The Count check keeps Last() from throwing on an
            // empty stack.
            backView.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    if (Navigation.NavigationStack.Count != 0 && (Navigation.NavigationStack.Last().GetType() == typeof(MineTask)))
                    {
                        await Navigation.PopAsync();
                    }
                })
            });
            // Read once here and captured by the search, refresh and paging closures; OnAppearing
            // reads it afresh.
            long userId = PersonalData.UserId;
            // The key the shown list was loaded with. Paging asks for more of that list, whatever
            // the search box holds by then.
            string searchKey = null;
            Entry searchEntry = new Entry { Placeholder = "请输入关键字进行搜索", ClearButtonVisibility = ClearButtonVisibility.WhileEditing, HorizontalTextAlignment = TextAlignment.Start, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)), HeightRequest = 40 };
            RefreshView refreshView = new RefreshView();
            // Submitting the search box restarts the list from page 1 with the typed key,
            // replacing the current items.
            searchEntry.Completed += async (sender, args) =>
            {
                UserDialogs.Instance.ShowLoading("", MaskType.Black);
                // Page 1 is requested and pageIndex only moves to 2 after a successful load, so a
                // failed search leaves pageIndex at 1.
                pageIndex = 1;
                this.Total = 0;
                Model.BaseListResponseModel<Model.TaskData> response = null;
                try
                {
                    if (Helpers.CommonHelper.CheckHasNetwork())
                    {
                        // The key is only remembered once a request will be sent, so a search
                        // without network leaves paging on the previous key.
                        searchKey = searchEntry.Text;
                        response = await Services.ApiService.GetMineTaskPageList(userId, searchKey, Token, PageSize, pageIndex);
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        Helpers.CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    await Helpers.CommonHelper.HandleException(ex);
                    return;
                }
                // Failure handling shared by all loaders: the error code shows the server's
                // message; an expired token shows a re-login toast and clears the session; a
                // message holding the server's generic error phrase is replaced by a "system busy"
                // toast; anything else shows the server's message. Each branch hides the loading
                // mask before returning.
                if (!response.IsSuccess)
                {
                    if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        Helpers.CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        Helpers.CommonHelper.ShortToast("登录状态失效，请重新登录");
                        UserDialogs.Instance.HideLoading();
                        Helpers.CommonHelper.ClearSessionInfo();
                        return;
                    }
                    else if (response.Message.Contains("出现错误"))
                    {
                        Helpers.CommonHelper.ShortToast("系统正忙，请稍后再试");
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    else
                    {
                        Helpers.CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                }
                // A missing total counts as 0, which shows the empty-list text and also makes
                // paging stop at once.
                this.Total = response.Total.GetValueOrDefault();
                if (this.Total == 0)
                {
                    collectionView.EmptyView = "无数据";
                }
                else
                {
                    collectionView.EmptyView = null;
                }
                // A new collection is built rather than clearing the old one. Paging reads it back
                // through ItemsSource, so later pages append to whatever list was loaded last.
                TaskDataListViewModel.Entries = new System.Collections.ObjectModel.ObservableCollection<Model.TaskData>(response.Data);
                collectionView.ItemsSource = TaskDataListViewModel.Entries;
                pageIndex += 1;
                UserDialogs.Instance.HideLoading();
            };
            searchEntry.Effects.Add(new TelmeVia.Effects.NoUnderlineEffect());
            AiForms.Effects.Border.SetOn(searchEntry, true);
            AiForms.Effects.Border.SetWidth(searchEntry, 0);

            // Selection is off because taps are handled by each row's own gesture recognizer.
            collectionView.SelectionMode = SelectionMode.None;
            // The event fires when the list scrolls to within 2 items of its end, which triggers
            // loading the next page.
            collectionView.RemainingItemsThreshold = 2;
            collectionView.RemainingItemsThresholdReached += async (sender, e) =>
            {
                if (!isAdding)
                {
                    isAdding = true;
                    // ItemsSource is the ObservableCollection set by a loader, which implements
                    // IList, so adding to it updates the list view in place. Before any load it is
                    // null, and the handler returns with nothing to extend.
                    var items = collectionView.ItemsSource as System.Collections.Generic.IList<Model.TaskData>;
                    if (items == null || items.Count == 0)
                    {
                        isAdding = false;
                        return;
                    }
                    // Stops once every item the server reports is loaded. With a total of 25 and,
                    // say, 10 items per page: after the first load there are 10 items and
                    // pageIndex is 2. The next two pages bring 20 and then 25, and 25 >= 25 ends
                    // further requests.
                    if (items.Count >= this.Total)
                    {
                        isAdding = false;
                        return;
                    }
                    UserDialogs.Instance.ShowLoading("", MaskType.Black);
                    Model.BaseListResponseModel<Model.TaskData> response = null;
                    try
                    {
                        if (Helpers.CommonHelper.CheckHasNetwork())
                        {
                            // Uses the remembered searchKey, not the search box, so new pages
                            // match the list already on screen.
                            response = await Services.ApiService.GetMineTaskPageList(userId, searchKey, Token, PageSize, pageIndex);
                        }
                        else
                        {
                            isAdding = false;
                            UserDialogs.Instance.HideLoading();
                            Helpers.CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        isAdding = false;
                        UserDialogs.Instance.HideLoading();
                        await Helpers.CommonHelper.HandleException(ex);
                        return;
                    }
                    if (!response.IsSuccess)
                    {
                        if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                        {
                            Helpers.CommonHelper.ShortToast(response.Message);
                            isAdding = false;
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                        {
                            Helpers.CommonHelper.ShortToast("登录状态失效，请重新登录");
                            isAdding = false;
                            UserDialogs.Instance.HideLoading();
                            Helpers.CommonHelper.ClearSessionInfo();
                            return;
                        }
                        else if (response.Message.Contains("出现错误"))
                        {
                            Helpers.CommonHelper.ShortToast("系统正忙，请稍后再试");
                            isAdding = false;
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        else
                        {
                            Helpers.CommonHelper.ShortToast(response.Message);
                            isAdding = false;
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                    }
                    // Total is taken again from each page, so the stop check above follows the
                    // server's latest count.
                    this.Total = response.Total.GetValueOrDefault();
                    foreach (var item in response.Data)
                    {
                        items.Add(item);
                    }
                    // pageIndex advances only after the items are appended. A failed page is
                    // therefore requested again on the next scroll to the end.
                    isAdding = false;
                    pageIndex += 1;
                    UserDialogs.Instance.HideLoading();
                }
            };
            // Each row has two lines. The task name spans all eight columns on top. Below it are
            // four label/value pairs in the order unmarked, pending, valid, invalid, each an
            // auto-width caption followed by a star-width bound count. A thin separator sits under
            // the row.
            collectionView.ItemTemplate = new DataTemplate(() =>
            {
                Label taskNameLabel = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center};
                taskNameLabel.SetBinding(Label.TextProperty, "TaskName");
                Label nomarkLabel = new Label { Text="未标记:", FontSize = 14, TextColor = Color.FromHex("#999999") };
                Label nomarkResultLabel = new Label { FontSize = 14, TextColor = Color.FromHex("#5B6A90") };
                nomarkResultLabel.SetBinding(Label.TextProperty, "NoMarkCount");
                Label validLabel = new Label { Text = "有效:", FontSize = 14, TextColor = Color.FromHex("#999999") };
                Label validResultLabel = new Label { FontSize = 14, TextColor = Color.FromHex("#5B6A90") };
                validResultLabel.SetBinding(Label.TextProperty, "ValidCount");
                Label invalidLabel = new Label { Text = "无效:", FontSize = 14, TextColor = Color.FromHex("#999999") };
                Label invalidResultLabel = new Label { FontSize = 14, TextColor = Color.FromHex("#5B6A90") };
                invalidResultLabel.SetBinding(Label.TextProperty, "InValidCount");
                Label determineLabel = new Label { Text = "待定:", FontSize = 14, TextColor = Color.FromHex("#999999") };
                Label determineResultLabel = new Label { FontSize = 14, TextColor = Color.FromHex("#5B6A90") };
                determineResultLabel.SetBinding(Label.TextProperty, "DetermineCount");
                var grid = new Grid
                {
                    ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },  },

                    RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } }
                };
                grid.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async (args) =>
                    {
                        // The row's binding context is the TaskData it shows, and its Id selects
                        // which customer resources the next page loads.
                        var item = grid.BindingContext as Model.TaskData;
                        // Pushes only when the detail page is not already on top, so a repeated
                        // tap after the first push has landed does not open it twice.
                        if (Navigation.NavigationStack.Count == 0 || (Navigation.NavigationStack.Last().GetType() != typeof(MineCustomerResource)))
                        {
                            await Navigation.PushAsync(new MineCustomerResource(item.Id));
                        }
                    })
                });
                grid.Margin = new Thickness(10, 0, 10, 0);
                // Left 0, right 8, top 0, bottom 1: the name covers row 0 across columns 0 through
                // 7.
                grid.Children.Add(taskNameLabel, 0, 8, 0, 1);
                grid.Children.Add(nomarkLabel, 0, 1);
                grid.Children.Add(nomarkResultLabel, 1, 1);
                grid.Children.Add(determineLabel, 2, 1);
                grid.Children.Add(determineResultLabel, 3, 1);
                grid.Children.Add(validLabel, 4, 1);
                grid.Children.Add(validResultLabel, 5, 1);
                grid.Children.Add(invalidLabel, 6, 1);
                grid.Children.Add(invalidResultLabel, 7, 1);
                grid.Padding = new Thickness(0, 10, 0, 10);
                return new StackLayout { Children = {grid, new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = Color.FromHex(ColorEnum.SeparatorColor)
                } }, Spacing = 0 };
            });
            refreshView.Content = collectionView;
            // Pull-to-refresh reloads page 1 with whatever the search box holds now, like a
            // search. It relies on the RefreshView spinner instead of the loading mask, so every
            // exit path must set IsRefreshing to false or the spinner keeps turning.
            refreshView.Command = new Command(async () =>
            {
                pageIndex = 1;
                this.Total = 0;
                Model.BaseListResponseModel<Model.TaskData> response = null;
                try
                {
                    if(Helpers.CommonHelper.CheckHasNetwork())
                    {
                        // Taken again from the box, so a key typed but never submitted still
                        // applies on refresh and to later pages.
                        searchKey = searchEntry.Text;
                        response = await Services.ApiService.GetMineTaskPageList(userId, searchKey, Token, PageSize, pageIndex);
                    }
                    else
                    {
                        refreshView.IsRefreshing = false;
                        Helpers.CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    refreshView.IsRefreshing = false;
                    await Helpers.CommonHelper.HandleException(ex);
                    return;
                }
                if (!response.IsSuccess)
                {
                    if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        Helpers.CommonHelper.ShortToast(response.Message);
                        refreshView.IsRefreshing = false;
                        return;
                    }
                    else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        Helpers.CommonHelper.ShortToast("登录状态失效，请重新登录");
                        refreshView.IsRefreshing = false;
                        Helpers.CommonHelper.ClearSessionInfo();
                        return;
                    }
                    else if (response.Message.Contains("出现错误"))
                    {
                        Helpers.CommonHelper.ShortToast("系统正忙，请稍后再试");
                        refreshView.IsRefreshing = false;
                        return;
                    }
                    else
                    {
                        Helpers.CommonHelper.ShortToast(response.Message);
                        refreshView.IsRefreshing = false;
                        return;
                    }                                    
                }
                this.Total = response.Total.GetValueOrDefault();
                // As after a search, the "no data" text shows only when the new list is empty.
                collectionView.EmptyView = this.Total == 0 ? "无数据" : null;
                TaskDataListViewModel.Entries = new System.Collections.ObjectModel.ObservableCollection<Model.TaskData>(response.Data);
                collectionView.ItemsSource = TaskDataListViewModel.Entries;
                // The next scroll to the end asks for page 2 of the refreshed list.
                pageIndex += 1;
                refreshView.IsRefreshing = false;
            });
            // Page layout from top to bottom: a search icon beside the search box, a separator,
            // then the refreshable list filling the rest.
            Content = new StackLayout
            {
                Spacing = 0,
                Children ={                    
                            new Grid
                            {
                            // The icon font file is named differently on Android than on other
                            // platforms, hence the platform check.
                            RowDefinitions = new RowDefinitionCollection{new RowDefinition { Height = GridLength.Auto}},
                            ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto)}, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }},
                            Children ={
                                {new Label{ FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont", Text = IconfontEnum.Search, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(10, 0, 0, 0), FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))  },0,0 },
                                {searchEntry,1,0 }
                            },
                            },
                            new BoxView
                            {
                                HeightRequest = ViewSizeEnum.SearchDataSepHeightRequest,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Color = Color.FromHex("#D8D8DA")
                            },
                            refreshView,
                    }
            };
            InitializeComponent();
        }

        /// <summary>
        /// First-time load of page 1 with an empty key, using pageIndex as the page currently holds
        /// it. Unlike search and refresh, this path does not set searchKey, so paging afterwards
        /// sends the key the constructor left.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (isFirstTime)
            {
                UserDialogs.Instance.ShowLoading("", MaskType.Black);
                var userId = PersonalData.UserId;
                Model.BaseListResponseModel<Model.TaskData> response = null;
                try
                {
                    if(Helpers.CommonHelper.CheckHasNetwork())
                    {
                        // Requested only when there is network; without it the page stays empty
                        // until a refresh or search.
                        response = await Services.ApiService.GetMineTaskPageList(userId, "", Token, PageSize, pageIndex);
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        Helpers.CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    await Helpers.CommonHelper.HandleException(ex);
                    return;
                }
                if (!response.IsSuccess)
                {
                    if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        Helpers.CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        return;
                    }
                    else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        Helpers.CommonHelper.ShortToast("登录状态失效，请重新登录");
                        UserDialogs.Instance.HideLoading();
                        Helpers.CommonHelper.ClearSessionInfo();
                        isFirstTime = false;
                        return;
                    }
                    else if (response.Message.Contains("出现错误"))
                    {
                        Helpers.CommonHelper.ShortToast("系统正忙，请稍后再试");
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        return;
                    }
                    else
                    {
                        Helpers.CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        return;
                    }
                }
                // No empty-list text is set on this path, so the "no data" text only appears after
                // a search or refresh.
                this.Total = response.Total.GetValueOrDefault();                
                TaskDataListViewModel.Entries = new System.Collections.ObjectModel.ObservableCollection<Model.TaskData>(response.Data);
                collectionView.ItemsSource = TaskDataListViewModel.Entries;
                // Moves pageIndex past the loaded page so scrolling to the end asks for the next
                // one.
                pageIndex += 1;
                UserDialogs.Instance.HideLoading();
                isFirstTime = false;
            }
            // The base page's appearing logic runs after the first load has finished or failed,
            // not before it.
            base.OnAppearing();
        }
    }
}

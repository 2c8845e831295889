/*
 * Shows one customer's detail page, built entirely in code: a header with the company name and an
 * edit glyph, then a tab control with three pull-to-refresh lists of contacts, follow-ups and
 * tracks. All three lists are filled from one GetCustomerDetail call. Its result is stored in the
 * view model's Entry, and Entry's Contacts, Tracks and Followups become the lists' sources. That
 * fetch runs on first appearance, on any pull-to-refresh, and when an edit page sends one of three
 * MessagingCenter messages; those subscriptions last from construction until a back action. A
 * contact row can dial a number either through a call-centre API and a calling page or directly
 * through a phone service, depending on a stored setting.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Plugin.Permissions;
using Xamarin.Essentials;
using Xam.Plugin.TabView;
using AiForms.Effects;

using TelmeVia.CustomControl;
using TelmeVia.Model;
using TelmeVia.Services;
using TelmeVia.Helpers;
using TelmeVia.ViewModel;
using TelmeVia.Converter;
using TelmeVia.Utilities.Enum;

using Acr.UserDialogs;

using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using RestSharp;

using Timer = System.Timers.Timer;

namespace TelmeVia.Customer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerDetail : CustomContentPage
    {
        /// <summary>
        /// The SelectedTabIndex of this control decides what the add glyph creates; positions 0, 1
        /// and 2 are contacts, follow-ups and tracks, in the order the tabs are added below.
        /// </summary>
        TabViewControl tabViewControl;
        /// <summary>
        /// The customer passed in. Its Id is read with .Value in every fetch and when a follow-up
        /// is added, so it must have a value or those calls throw InvalidOperationException.
        /// </summary>
        CustomerData CustomerData;
        /// <summary>
        /// Holds the last fetched detail in Entry; each successful fetch replaces Entry before the
        /// lists are pointed at its collections.
        /// </summary>
        CustomerDetailViewModel CustomerDetailViewModel;
        /// <summary>
        /// True until OnAppearing has tried the first load. Every outcome of that attempt clears
        /// it, so returning from an edit page does not refetch; later reloads come only from
        /// refreshes and messages.
        /// </summary>
        Boolean isFirstTime;

        /// <summary>
        /// Reload paths set ItemsSource to null first and then reassign it from the new Entry, so a
        /// cleared list shows empty while a fetch is running.
        /// </summary>
        CollectionView linkCollectionView, trackCollectionView, followupCollectionView;
        /// <summary>
        /// Each RefreshView wraps one list, but its command refetches the whole customer detail and
        /// refills all three lists; only its own spinner is stopped afterwards.
        /// </summary>
        RefreshView refreshView, followupRefreshView, trackRefreshView;
        /// <summary>
        /// Starts with the passed company name and is replaced by the name sent with the
        /// CustomerEdit message after a successful reload.
        /// </summary>
        Label companyLable;

        /// <summary>
        /// One customer: its name with an edit glyph above three tabs, contacts (0), follow-ups (1)
        /// and tracks (2); the add glyph adds to the tab shown.
        /// </summary>
        public CustomerDetail(CustomerData customerData)
            : base("客户详情", new Label { FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont", Text = IconfontEnum.Add })
        {
            CustomerData = customerData;
            isFirstTime = true;
            // Entry is set only after the first successful fetch, so until then the three lists
            // have no source.
            CustomerDetailViewModel = new CustomerDetailViewModel(null);
            // backView and extraView come from the base page. extraView is wired to
            // ToolbarEdit_Clicked, which adds an item to the current tab, while the pencil below
            // opens the customer editor.
            backView.GestureRecognizers.Add(Tap(BackButton_Clicked));
            extraView.GestureRecognizers.Add(Tap(ToolbarEdit_Clicked));

            companyLable = new Label { Text = CustomerData.CustomerCompanyName, FontSize = 18, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand };
            var editLabel = new Label
            {
                FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                Text = IconfontEnum.Edit,
                FontSize = 25,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex(ColorEnum.NormalOpColor)
            };
            // The pencil opens CustomerEdit for the whole customer, not for an item on a tab.
            editLabel.GestureRecognizers.Add(Tap(ToolbarRight_Clicked));

            // Each template is a factory method, so every item gets its own views. SelectionMode
            // None leaves taps to the gesture recognizers inside the templates.
            linkCollectionView = new CollectionView { SelectionMode = SelectionMode.None, ItemTemplate = new DataTemplate(CreateLinkManTemplate) };
            followupCollectionView = new CollectionView { SelectionMode = SelectionMode.None, ItemTemplate = new DataTemplate(CreateFollowupTemplate) };
            trackCollectionView = new CollectionView { SelectionMode = SelectionMode.None, ItemTemplate = new DataTemplate(CreateTrackTemplate) };
            refreshView = new RefreshView { Content = linkCollectionView, Command = new Command(RefreshContacts) };
            followupRefreshView = new RefreshView { Content = followupCollectionView, Command = new Command(RefreshFollowups) };
            trackRefreshView = new RefreshView { Content = trackCollectionView, Command = new Command(RefreshTracks) };
            // The tab order here fixes the indexes used by ToolbarEdit_Clicked and
            // TabViewControl_PositionChanged: 0 contacts, 1 follow-ups, 2 tracks.
            tabViewControl = new TabViewControl
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemSource =
                {
                    new TabItem("联系人", refreshView),
                    new TabItem("跟进记录", followupRefreshView),
                    new TabItem("跟踪", trackRefreshView)
                }
            };
            // Hides the add glyph on the tracks tab, where ToolbarEdit_Clicked has nothing to add.
            tabViewControl.PositionChanged += TabViewControl_PositionChanged;
            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10), Children = { companyLable, editLabel } },
                    new BoxView { HeightRequest = 1, Color = Color.FromHex(ColorEnum.SeparatorColor) },
                    tabViewControl
                }
            };
            // Each handler refetches the detail when the matching edit page sends its message.
            // They stay registered until OnBackButtonPressed or BackButton_Clicked unsubscribes
            // them, so the keys and sender types here must match those calls.
            MessagingCenter.Subscribe<LinkManEdit>(this, "LinkMan", LinkManUpdateHandler);
            MessagingCenter.Subscribe<CustomerEdit, string>(this, "CustomerEdit", CustomerEditUpdateHandler);
            MessagingCenter.Subscribe<FollowupEdit>(this, "FollowupEdit", FollowupUpdateHandler);
            InitializeComponent();
        }

        /// <summary>
        /// Shows a blocking loader, fetches the detail and then either fills the three lists or
        /// shows a toast. The response is checked in a fixed order: success; the generic error
        /// code; the expired-token code, which also clears the session; a message containing a
        /// server-error phrase, replaced by a busy toast; and finally the raw message.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Makes the fetch happen once per page instance, even when the page reappears after a
            // pushed page is popped.
            if (isFirstTime)
            {
                UserDialogs.Instance.ShowLoading("", MaskType.Black);

                BaseResponseModel<TelmeVia.Model.CustomerDetail> response = null;

                try
                {
                    // Without network no request is made. The loader is hidden and the flag
                    // cleared, so the page does not retry on its next appearance.
                    if (CommonHelper.CheckHasNetwork())
                    {
                        response = await ApiService.GetCustomerDetail(CustomerData.Id.Value, Token);
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");

                        return;
                    }
                }
                catch (Exception exception)
                {
                    // Any exception from the call goes to the shared handler after the loader is
                    // hidden, so the black mask never stays up.
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    await CommonHelper.HandleException(exception);

                    return;
                }

                // response cannot be null here, because both paths that leave it null return
                // early.
                if (response.IsSuccess)
                {
                    TelmeVia.Model.CustomerDetail customerDetail = response.Data;

                    CustomerDetailViewModel.Entry = customerDetail;

                    // The lists take Entry's collections directly, so they show whatever that
                    // object holds.
                    linkCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Contacts;
                    trackCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Tracks;
                    followupCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Followups;

                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                }
                else if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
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
                    // Session info is cleared after the toast; the page itself stays open.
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
            // Only the success path and later appearances reach the base call; the failure
            // branches return before it.
            base.OnAppearing();
        }

        /// <summary>
        /// Drops the three subscriptions before the default back handling, so messages sent
        /// afterwards no longer reach this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Unsubscribe<LinkManEdit>(this, "LinkMan");
            MessagingCenter.Unsubscribe<CustomerEdit, string>(this, "CustomerEdit");
            MessagingCenter.Unsubscribe<FollowupEdit>(this, "FollowupEdit");
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Unsubscribes the same three messages and pops, but only while a CustomerDetail is on top
        /// of the stack. A repeated tap after the pop finds another page on top and does nothing,
        /// unless that page is also a CustomerDetail.
        /// </summary>
        private async void BackButton_Clicked(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Count != 0 && Navigation.NavigationStack.Last().GetType() == typeof(CustomerDetail))
            {
                MessagingCenter.Unsubscribe<LinkManEdit>(this, "LinkMan");
                MessagingCenter.Unsubscribe<CustomerEdit, string>(this, "CustomerEdit");
                MessagingCenter.Unsubscribe<FollowupEdit>(this, "FollowupEdit");
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Tab 0 opens LinkManEdit with a new contact tied to this customer, and tab 1 opens
        /// FollowupEdit with a new follow-up; tab 2 and any other index do nothing. The
        /// top-of-stack check keeps a second tap from pushing another copy of the same editor once
        /// the first push has landed.
        /// </summary>
        private async void ToolbarEdit_Clicked(object sender, EventArgs e)
        {
            switch (tabViewControl.SelectedTabIndex)
            {
                case 0:
                    if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(LinkManEdit))
                    {
                        // The new LinkMan carries only the customer id and name, unlike
                        // LinkManGrid_Tapped, which passes an existing contact.
                        await Navigation.PushAsync(new LinkManEdit(new LinkMan { CustomerId = CustomerData.Id, CustomerCompanyName = CustomerData.CustomerCompanyName }));
                    }
                    break;
                case 1:
                    if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(FollowupEdit))
                    {
                        // Reads Id.Value, so it throws if the customer has no Id.
                        await Navigation.PushAsync(new FollowupEdit(new CustomerFollowup { CustomerCompanyName = CustomerData.CustomerCompanyName, CustomerId = CustomerData.Id.Value }));
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens CustomerEdit for this customer unless one is already on top. The string that comes
        /// with CustomerEdit's message becomes the header text in CustomerEditUpdateHandler.
        /// </summary>
        private async void ToolbarRight_Clicked(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(CustomerEdit))
            {
                await Navigation.PushAsync(new CustomerEdit(CustomerData));
            }
        }

        /// <summary>
        /// Task.Run only queues a callback back onto the main thread, so the outer await finishes
        /// once the callback is queued, not when the fetch ends; all view updates happen on the
        /// main thread. Responses are handled in the same order as in OnAppearing, but isFirstTime
        /// is not touched.
        /// </summary>
        private async void LinkManUpdateHandler(LinkManEdit sender)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    UserDialogs.Instance.ShowLoading("", MaskType.Black);

                    // Only the contacts and tracks lists are cleared; the follow-up list keeps its
                    // old source until a successful fetch replaces it.
                    linkCollectionView.ItemsSource = null;
                    trackCollectionView.ItemsSource = null;

                    BaseResponseModel<TelmeVia.Model.CustomerDetail> response = null;

                    try
                    {
                        if (CommonHelper.CheckHasNetwork())
                        {
                            response = await ApiService.GetCustomerDetail(CustomerData.Id.Value, Token);
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");

                            return;
                        }
                    }
                    catch (Exception exception)
                    {
                        UserDialogs.Instance.HideLoading();
                        await CommonHelper.HandleException(exception);

                        return;
                    }

                    // Reached only with a response, since the no-network and exception paths
                    // return first.
                    if (response.IsSuccess)
                    {
                        TelmeVia.Model.CustomerDetail customerDetail = response.Data;

                        CustomerDetailViewModel.Entry = customerDetail;

                        linkCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Contacts;
                        trackCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Tracks;
                        followupCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Followups;

                        UserDialogs.Instance.HideLoading();

                    }
                    else if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();

                    }
                    else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        UserDialogs.Instance.HideLoading();
                        CommonHelper.ClearSessionInfo();
                        
                    }
                    else if (response.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast("系统正忙，请稍后再试");
                        UserDialogs.Instance.HideLoading();

                    }
                    else
                    {
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();

                    }
                });
            });
        }

        /// <summary>
        /// Same reload as LinkManUpdateHandler, started by CustomerEdit's message; arg is the
        /// header text to show.
        /// </summary>
        private async void CustomerEditUpdateHandler(CustomerEdit sender, string arg)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    UserDialogs.Instance.ShowLoading("", MaskType.Black);

                    linkCollectionView.ItemsSource = null;
                    trackCollectionView.ItemsSource = null;

                    BaseResponseModel<TelmeVia.Model.CustomerDetail> response = null;

                    try
                    {
                        if (CommonHelper.CheckHasNetwork())
                        {
                            response = await ApiService.GetCustomerDetail(CustomerData.Id.Value, Token);
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");

                            return;
                        }
                    }
                    catch (Exception exception)
                    {
                        UserDialogs.Instance.HideLoading();
                        await CommonHelper.HandleException(exception);

                        return;
                    }

                    if (response.IsSuccess)
                    {
                        TelmeVia.Model.CustomerDetail customerDetail = response.Data;

                        CustomerDetailViewModel.Entry = customerDetail;
                        // The header changes only when the reload succeeds; on any failure it
                        // keeps the previous name.
                        companyLable.Text = arg;

                        linkCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Contacts;
                        trackCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Tracks;
                        followupCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Followups;

                        UserDialogs.Instance.HideLoading();
                    }
                    else if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                    }
                    else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        UserDialogs.Instance.HideLoading();
                        CommonHelper.ClearSessionInfo();
                    }
                    else if (response.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast("系统正忙，请稍后再试");
                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                    }
                });
            });
        }

        /// <summary>
        /// Pull-to-refresh for the contacts tab. Unlike the message handlers, it shows no loader
        /// and clears all three lists. Every exit sets refreshView.IsRefreshing to false so the
        /// spinner stops, and errors are checked in the same order as in OnAppearing.
        /// </summary>
        private async void RefreshContacts()
        {
            linkCollectionView.ItemsSource = null;
            trackCollectionView.ItemsSource = null;
            followupCollectionView.ItemsSource = null;

            BaseResponseModel<TelmeVia.Model.CustomerDetail> response = null;

            try
            {
                if (CommonHelper.CheckHasNetwork())
                {
                    response = await ApiService.GetCustomerDetail(CustomerData.Id.Value, Token);
                }
                else
                {
                    refreshView.IsRefreshing = false;
                    CommonHelper.ShortToast("当前网络不可用，请稍后再试");

                    return;
                }
            }
            catch (Exception exception)
            {
                refreshView.IsRefreshing = false;
                await CommonHelper.HandleException(exception);

                return;
            }

            if (response.IsSuccess)
            {
                TelmeVia.Model.CustomerDetail customerDetail = response.Data;

                CustomerDetailViewModel.Entry = customerDetail;

                linkCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Contacts;
                trackCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Tracks;
                followupCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Followups;

                refreshView.IsRefreshing = false;
            }
            else if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
            {
                CommonHelper.ShortToast(response.Message);
                refreshView.IsRefreshing = false;
            }
            else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
            {
                CommonHelper.ShortToast("登录状态失效，请重新登录");
                refreshView.IsRefreshing = false;
                CommonHelper.ClearSessionInfo();
            }
            else if (response.Message.Contains("出现错误"))
            {
                CommonHelper.ShortToast("系统正忙，请稍后再试");
                refreshView.IsRefreshing = false;
            }
            else
            {
                CommonHelper.ShortToast(response.Message);
                refreshView.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Same as RefreshContacts but bound to the follow-up tab, so followupRefreshView's spinner
        /// is stopped; the other tabs' lists are still cleared and refilled.
        /// </summary>
        private async void RefreshFollowups()
        {
            linkCollectionView.ItemsSource = null;
            trackCollectionView.ItemsSource = null;
            followupCollectionView.ItemsSource = null;

            BaseResponseModel<TelmeVia.Model.CustomerDetail> response = null;

            try
            {
                if (CommonHelper.CheckHasNetwork())
                {
                    response = await ApiService.GetCustomerDetail(CustomerData.Id.Value, Token);
                }
                else
                {
                    followupRefreshView.IsRefreshing = false;
                    CommonHelper.ShortToast("当前网络不可用，请稍后再试");

                    return;
                }
            }
            catch (Exception exception)
            {
                followupRefreshView.IsRefreshing = false;
                await CommonHelper.HandleException(exception);

                return;
            }

            if (response.IsSuccess)
            {
                TelmeVia.Model.CustomerDetail customerDetail = response.Data;

                CustomerDetailViewModel.Entry = customerDetail;

                linkCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Contacts;
                trackCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Tracks;
                followupCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Followups;

                followupRefreshView.IsRefreshing = false;
            }
            else if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
            {
                CommonHelper.ShortToast(response.Message);
                followupRefreshView.IsRefreshing = false;
            }
            else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
            {
                CommonHelper.ShortToast("登录状态失效，请重新登录");
                followupRefreshView.IsRefreshing = false;
                CommonHelper.ClearSessionInfo();
            }
            else if (response.Message.Contains("出现错误"))
            {
                CommonHelper.ShortToast("系统正忙，请稍后再试");
                followupRefreshView.IsRefreshing = false;
            }
            else
            {
                CommonHelper.ShortToast(response.Message);
                followupRefreshView.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Same again for the tracks tab, stopping trackRefreshView's spinner.
        /// </summary>
        private async void RefreshTracks()
        {
            linkCollectionView.ItemsSource = null;
            trackCollectionView.ItemsSource = null;
            followupCollectionView.ItemsSource = null;

            BaseResponseModel<TelmeVia.Model.CustomerDetail> response = null;

            try
            {
                if (CommonHelper.CheckHasNetwork())
                {
                    response = await ApiService.GetCustomerDetail(CustomerData.Id.Value, Token);
                }
                else
                {
                    trackRefreshView.IsRefreshing = false;
                    CommonHelper.ShortToast("当前网络不可用，请稍后再试");

                    return;
                }
            }
            catch (Exception exception)
            {
                trackRefreshView.IsRefreshing = false;
                await CommonHelper.HandleException(exception);

                return;
            }

            if (response.IsSuccess)
            {
                TelmeVia.Model.CustomerDetail customerDetail = response.Data;

                CustomerDetailViewModel.Entry = customerDetail;

                linkCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Contacts;
                trackCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Tracks;
                followupCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Followups;

                trackRefreshView.IsRefreshing = false;
            }
            else if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
            {
                CommonHelper.ShortToast(response.Message);
                trackRefreshView.IsRefreshing = false;
            }
            else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
            {
                CommonHelper.ShortToast("登录状态失效，请重新登录");
                trackRefreshView.IsRefreshing = false;
                CommonHelper.ClearSessionInfo();
            }
            else if (response.Message.Contains("出现错误"))
            {
                CommonHelper.ShortToast("系统正忙，请稍后再试");
                trackRefreshView.IsRefreshing = false;
            }
            else
            {
                CommonHelper.ShortToast(response.Message);
                trackRefreshView.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Shows and enables the add glyph on tabs 0 and 1 and hides and disables it on tab 2,
        /// matching what ToolbarEdit_Clicked can add. Position 3 and any other position leave the
        /// glyph as it was.
        /// </summary>
        private void TabViewControl_PositionChanged(object sender, Xam.Plugin.TabView.PositionChangedEventArgs e)
        {
            switch (e.NewPosition)
            {
                case 0:
                    extraView.IsVisible = true;
                    extraView.IsEnabled = true;
                    break;
                case 1:
                    extraView.IsVisible = true;
                    extraView.IsEnabled = true;
                    break;
                case 2:
                    extraView.IsVisible = false;
                    extraView.IsEnabled = false;
                    break;
                case 3:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reload after FollowupEdit's message. It has the same structure as LinkManUpdateHandler,
        /// including clearing only the contacts and tracks lists before the fetch.
        /// </summary>
        private async void FollowupUpdateHandler(FollowupEdit sender)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    UserDialogs.Instance.ShowLoading("", MaskType.Black);

                    linkCollectionView.ItemsSource = null;
                    trackCollectionView.ItemsSource = null;

                    BaseResponseModel<TelmeVia.Model.CustomerDetail> response = null;

                    try
                    {
                        if (CommonHelper.CheckHasNetwork())
                        {
                            response = await ApiService.GetCustomerDetail(CustomerData.Id.Value, Token);
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");

                            return;
                        }
                    }
                    catch (Exception exception)
                    {
                        UserDialogs.Instance.HideLoading();
                        await CommonHelper.HandleException(exception);

                        return;
                    }

                    if (response.IsSuccess)
                    {
                        TelmeVia.Model.CustomerDetail customerDetail = response.Data;

                        CustomerDetailViewModel.Entry = customerDetail;

                        linkCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Contacts;
                        trackCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Tracks;
                        followupCollectionView.ItemsSource = CustomerDetailViewModel.Entry.Followups;

                        UserDialogs.Instance.HideLoading();

                    }
                    else if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();

                    }
                    else if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        UserDialogs.Instance.HideLoading();
                        CommonHelper.ClearSessionInfo();
                        
                    }
                    else if (response.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast("系统正忙，请稍后再试");
                        UserDialogs.Instance.HideLoading();

                    }
                    else
                    {
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();

                    }
                });
            });
        }

        /// <summary>
        /// Builds one contact card: five label/value rows split by lines of height 1. Rows
        /// alternate 2* content rows and Auto separators. With HeightRequest 200 and four 1-high
        /// separators, the remaining 196 is split evenly, so each of the five rows is about 39.2
        /// high. Only the mobile and phone rows get a dial icon.
        /// </summary>
        private object CreateLinkManTemplate()
        {
            Grid nameGrid = GenerateGrid("姓名", "Name", false);
            // The mobile and phone rows show the Pseudo properties. The dial handler in
            // GenerateGrid uses these binding names to pick which real number to call.
            Grid mobileGrid = GenerateGrid("手机", "PseudoMobile", true);
            Grid wxGrid = GenerateGrid("微信", "WxNumber", false);
            Grid phoneGrid = GenerateGrid("电话", "PseudoPhoneNumber", true);
            Grid emailGrid = GenerateGrid("邮箱", "Email", false);

            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowSpacing = 0,
                BackgroundColor = Color.White
            };

            grid.Children.Add(nameGrid, 0, 0);
            grid.Children.Add(new BoxView { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, Color = Color.FromHex(ColorEnum.SeparatorColor) }, 0, 1);
            grid.Children.Add(mobileGrid, 0, 2);
            grid.Children.Add(new BoxView { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, Color = Color.FromHex(ColorEnum.SeparatorColor) }, 0, 3);
            grid.Children.Add(wxGrid, 0, 4);
            grid.Children.Add(new BoxView { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, Color = Color.FromHex(ColorEnum.SeparatorColor) }, 0, 5);
            grid.Children.Add(phoneGrid, 0, 6);
            grid.Children.Add(new BoxView { HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, Color = Color.FromHex(ColorEnum.SeparatorColor) }, 0, 7);
            grid.Children.Add(emailGrid, 0, 8);

            grid.HeightRequest = 200;
            grid.Padding = new Thickness(10, 0, 10, 0);
            grid.BackgroundColor = Color.White;

            // Tapping the card opens that contact's editor. The handler needs the instance, which
            // is why this template, unlike the other two, is not static.
            TapGestureRecognizer linkManTap = new TapGestureRecognizer();
            linkManTap.Tapped += LinkManGrid_Tapped;
            grid.GestureRecognizers.Add(linkManTap);

            // The grid gets the item's BindingContext through this wrapper, which both the card
            // tap and the dial handler rely on.
            return new StackLayout { Children = { grid }, Spacing = 0 };
        }

        /// <summary>
        /// The grid's BindingContext is the tapped LinkMan from the list row, so the cast throws if
        /// the list ever holds another type. Opens LinkManEdit with that existing contact.
        /// </summary>
        private async void LinkManGrid_Tapped(object sender, EventArgs args)
        {
            var linkMan = (LinkMan)((Grid)sender).BindingContext;

            if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(LinkManEdit))
            {
                await Navigation.PushAsync(new LinkManEdit(linkMan));
            }
        }

        /// <summary>
        /// Follow-up row: author name top left, time top right, then a full-width line from
        /// WrapConverter and the follow-up text. Rows are 1*, 1* and 2*; the columns are Auto then
        /// Star, so the time column takes whatever width the author name leaves.
        /// </summary>
        private static object CreateFollowupTemplate()
        {
            Label createUserLabel = new Label { Margin = new Thickness(0, 5, 0, 0) };
            createUserLabel.SetBinding(Label.TextProperty, "CreateUserName");

            Label wrapLabel = new Label();
            // Path "." binds the whole item, so WrapConverter receives the follow-up object rather
            // than a single property.
            wrapLabel.SetBinding(Label.TextProperty, new Binding(".", converter: new WrapConverter()));

            Label contentLabel = new Label();
            contentLabel.SetBinding(Label.TextProperty, "FollowupContent");

            Label timeLabel = new Label { HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 5, 0, 0) };
            timeLabel.SetBinding(Label.TextProperty, new Binding("CreateTime", converter: new TimeConverter()));

            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 5, 10, 5)
            };

            grid.Children.Add(createUserLabel, 0, 0);
            grid.Children.Add(timeLabel, 1, 0);
            // This Add overload takes left, right, top and bottom with exclusive ends, so (0, 2,
            // 1, 2) spans columns 0 and 1 in row 1 only.
            grid.Children.Add(wrapLabel, 0, 2, 1, 2);
            grid.Children.Add(contentLabel, 0, 2, 2, 3);
            grid.BackgroundColor = Color.White;

            return new StackLayout { Children = { grid }, Spacing = 0 };
        }

        /// <summary>
        /// Track row with columns of 2*, 2* and 6*, that is 20%, 20% and 60% of the width. The icon
        /// fills column 0 over rows 0–1 with the subject name under it; the nickname and time share
        /// row 0 to its right; the description spans columns 1–2 over rows 1–2.
        /// </summary>
        private static object CreateTrackTemplate()
        {
            Label nickNameLabel = new Label { Margin = new Thickness(0, 5, 0, 0), FontSize = 14 };
            nickNameLabel.SetBinding(Label.TextProperty, "NickName");

            Label timeLabel = new Label { HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 5, 0, 0), FontSize = 14 };
            timeLabel.SetBinding(Label.TextProperty, new Binding("CreateTime", converter: new TimeConverter()));

            Label subjectLabel = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start, FontSize = 14 };
            subjectLabel.SetBinding(Label.TextProperty, "SubjectName");

            Label descriptionLabel = new Label { FontSize = 14 };
            descriptionLabel.SetBinding(Label.TextProperty, "SubjectDescriptName");

            // Android takes the font file name with a family suffix, other platforms the family
            // name. The text comes from SubjectType through TrackConverter and is drawn in this
            // icon font.
            Label iconLabel = new Label
            {
                FontFamily = Device.RuntimePlatform == nameof(Device.Android) ? "iconfont.ttf#iconfont" : "iconfont",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 50,
                Margin = new Thickness(0, 5, 0, 0)
            };
            iconLabel.SetBinding(Label.TextProperty, new Binding("SubjectType", converter: new TrackConverter()));

            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) }
                },
                Padding = new Thickness(10, 5, 10, 5)
            };

            grid.Children.Add(nickNameLabel, 1, 2, 0, 1);
            grid.Children.Add(timeLabel, 2, 3, 0, 1);
            grid.Children.Add(subjectLabel, 0, 1, 2, 3);
            grid.Children.Add(descriptionLabel, 1, 3, 1, 3);
            grid.Children.Add(iconLabel, 0, 1, 0, 2);
            grid.BackgroundColor = Color.White;

            return new StackLayout { Children = { grid }, Spacing = 0 };
        }

        /// <summary>
        /// Builds one contact-card row: the key in the first 2* column, the bound value in the 6*
        /// middle column and an optional dial icon in the last 2* column. The columns take 20%, 60%
        /// and 20%, so 340 units of width gives 68, 204 and 68. value is both the binding path and
        /// the switch the dial handler uses.
        /// </summary>
        private Grid GenerateGrid(string key, string value, Boolean isNeedPhone)
        {
            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height =new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star)}, new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star)}, new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star)}
                }
            };

            Label keyLabel = new Label
            {
                Text = key,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            Label valueLabel = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            valueLabel.SetBinding(Label.TextProperty, value);

            // The icon and its handler are made for every row, but the icon is only attached when
            // isNeedPhone is true.
            Label phoneImage = new Label
            {
                FontSize = 30,
                FontFamily = Device.RuntimePlatform == nameof(Device.Android) ? "iconfont.ttf#iconfont" : "iconfont",
                Text = IconfontEnum.Op_Dial,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromHex(ColorEnum.NormalOpColor)
            };

            TapGestureRecognizer phoneImageTap = new TapGestureRecognizer();
            phoneImageTap.Tapped += async (sender, args) =>
            {
                // The label inherits the LinkMan from the card, so the handler reads the real
                // numbers from it rather than the displayed pseudo values.
                var currentItem = (LinkMan)((Label)sender).BindingContext;

                String phone = String.Empty;
                String pseudoPhone = String.Empty;

                // The mobile row calls Mobile and the phone row calls PhoneNumber; each keeps its
                // Pseudo value for the calling page. Any other binding name leaves phone empty and
                // ends at the toast below.
                if (value == "PseudoMobile")
                {
                    phone = currentItem.Mobile;
                    pseudoPhone = currentItem.PseudoMobile;
                }
                else if (value == "PseudoPhoneNumber")
                {
                    phone = currentItem.PhoneNumber;
                    pseudoPhone = currentItem.PseudoPhoneNumber;
                }

                if (String.IsNullOrEmpty(phone))
                {
                    CommonHelper.ShortToast("未配置号码，无法拨打");
                    return;
                }

                // The stored setting picks how the call is made; values other than "1" and "2"
                // make the tap do nothing after the number check.
                String callSetting = SettingsHelper.CallSetting;

                if (callSetting == "1")
                {
                    // This route writes a contact, so it needs contacts permission. If that is not
                    // granted it stops with a toast and sends no request.
                    var permissionStatuses = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Contacts });
                    var permissionStatus = permissionStatuses[Permission.Contacts];
                    if (permissionStatus != PermissionStatus.Granted)
                    {
                        CommonHelper.ShortToast("请先授予通讯录的权限");
                        return;
                    }
                    BaseResponseModel<String> responseData = null;

                    try
                    {
                        // The call-centre request needs network. Its Data is a string that is
                        // saved as a contact under the company name before the calling page opens.
                        if (CommonHelper.CheckHasNetwork())
                        {
                            // "2" is passed as the call type to both the call-centre API and
                            // CallingPage, so the two values must stay in step. The call goes
                            // out for the contact's customer.
                            responseData = await ApiService.InvokeCallCenter(currentItem.CustomerId, phone, CallType.Customer, Token);
                        }
                        else
                        {
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                    }
                    catch (Exception exception)
                    {
                        await CommonHelper.HandleException(exception);

                        return;
                    }

                    // responseData is set here because the no-network and exception paths return
                    // first. Errors are checked in the same order as the detail fetches.
                    if (responseData.IsSuccess)
                    {
                        IUserContactsService userContactsService = DependencyService.Get<IUserContactsService>();
                        await userContactsService.AddContact(PersonalData.CompanyName, responseData.Data);
                        // Opens CallingPage without animation unless it is already the top modal;
                        // the page is given the pseudo number, not the real one.
                        if (Navigation.ModalStack.Count == 0 || Navigation.ModalStack.Last().GetType() != typeof(CallingPage))
                        {
                            await Navigation.PushModalAsync(new CallingPage(pseudoPhone, currentItem.CustomerId, CallType.Customer), false);
                        }

                    }
                    else if (responseData.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        CommonHelper.ShortToast(responseData.Message);
                    }
                    else if (responseData.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        CommonHelper.ClearSessionInfo();
                    }
                    else if (responseData.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast("系统正忙，请稍后再试");
                    }
                    else
                    {
                        CommonHelper.ShortToast(responseData.Message);
                    }


                }
                else if (callSetting == "2")
                {
                    // On Android the user first confirms the number; phone permission is then
                    // checked and only requested if it is missing.
                    if (Device.RuntimePlatform == nameof(Device.Android))
                    {
                        var config = new ConfirmConfig() { Message = $"确定要拨打:{phone}吗?", OkText = "确定", CancelText = "取消" };

                        if (await UserDialogs.Instance.ConfirmAsync(config))
                        {
                            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);
                            if (status != PermissionStatus.Granted)
                            {
                                var statusResult = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Phone });
                                status = statusResult[Permission.Phone];
                            }
                            // Granted dials, Unknown ends with no message, and any other status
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
                    else
                    {
                        // On other platforms the call is made at once, with no confirmation or
                        // permission check here.
                        DependencyService.Get<IPhoneCallService>().MakeQuickCall(phone);
                    }
                }
            };
            phoneImage.GestureRecognizers.Add(phoneImageTap);

            grid.Children.Add(keyLabel, 0, 0);
            grid.Children.Add(valueLabel, 1, 0);
            // Rows without a phone leave the third column empty but keep its width, so the values
            // line up across all rows of the card.
            if (isNeedPhone)
            {
                grid.Children.Add(phoneImage, 2, 0);
            }

            return grid;
        }
    }
}

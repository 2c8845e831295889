/*
 * Shows the call records for PersonalData.UserId as a paged, searchable list, plays a record's
 * audio in an overlay player and calls a record's number back. OnAppearing loads the first page
 * once. The search entry's Completed handler and pull-to-refresh reload from page 1, and the
 * CollectionView's threshold event appends later pages; all of them call ApiService.GetFSCdrInfos,
 * share the inherited pageIndex and Total counters, and handle errors in the same branches. A
 * row's listen action downloads the recording with DownLoadFielToMemoryStream, loads it into the
 * one player and shows the overlay, where a half-second timer moves the slider and
 * SliderValueChanged seeks when the user drags. A row's call action either goes through the call
 * center and opens CallingPage, or dials directly, depending on SettingsHelper.CallSetting.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.Converter;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TelmeVia.Services;
using System.Threading.Tasks;
using TelmeVia.ViewModel;
using TelmeVia.Utilities.Enum;
using Plugin.SimpleAudioPlayer;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Acr.UserDialogs;

namespace TelmeVia.Mine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallRecordPage : CustomControl.CustomContentPage
    {

        /// <summary>
        /// The list view. After a successful load its ItemsSource is the view model's current
        /// Entries collection, and load-more appends to that same collection.
        /// </summary>
        private CollectionView collectionView;
        /// <summary>
        /// Holds the Entries collection. Each full load (first load, search, refresh) replaces the
        /// collection.
        /// </summary>
        private FSCdrInfoListViewModel fSCdrInfoListViewModel;

        /// <summary>
        /// True until the first OnAppearing load finishes, whether it succeeds or fails. Later
        /// appearances do not reload.
        /// </summary>
        private bool isFirstTime;
        /// <summary>
        /// Set while a load-more request is running, so threshold events that fire during it return
        /// at once. Every exit path of that handler clears it again.
        /// </summary>
        private bool isAdding;
        //获取录音超时
        private bool isTimeOut;

        /// <summary>
        /// Playback position bar. Its Maximum is set to the track duration on each play, the timer
        /// moves it, and user drags seek the player.
        /// </summary>
        private Slider slider;

        /// <summary>
        /// One player serves every row. Each listen tap loads a new recording into it.
        /// </summary>
        private ISimpleAudioPlayer player;
        /// <summary>
        /// Top line of the overlay. It is rewritten with the callee number each time a recording
        /// starts.
        /// </summary>
        private Label dialogCalleeLabel;

        /// <summary>
        /// Builds the whole page in code: search bar, list with item template, refresh wrapper and
        /// audio overlay. The handlers are closures that share the userId and searchKey locals
        /// declared below.
        /// </summary>
        public CallRecordPage() : base("通话记录", null)
        {
            collectionView = new CollectionView
            {
                BackgroundColor = Color.FromHex("#F2F2F2")
            };

            // Only the view model's Entries property is used on this page.
            fSCdrInfoListViewModel = new FSCdrInfoListViewModel(null);
            isFirstTime = true;
            dialogCalleeLabel = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };

            // Read once here. Search, refresh and load-more all send this value, while OnAppearing
            // reads PersonalData.UserId again for the first load.
            var userId = PersonalData.UserId;
            // The key the shown list was loaded with. Paging asks for more of that list, whatever
            // the search box holds by then.
            string searchKey = null;
            // The plugin's shared player instance.
            player = CrossSimpleAudioPlayer.Current;

            // Player overlay. It stays hidden until a recording loads successfully, and it is
            // added after the list to the same absolute layout, so it covers the list when
            // visible.
            ContentView contentView = new ContentView
            {
                IsVisible = false,
                BackgroundColor = Color.FromHex("#C0808080"),
            };

            slider = new Slider
            {
                MaximumTrackColor = Color.FromHex("#0099FF"),
                MinimumTrackColor = Color.FromHex("#0099FF")
            };
            // The timer callbacks below detach this handler while they write the position, so only
            // user changes reach it.
            slider.ValueChanged += SliderValueChanged;

            backView.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        // Pops only when this page is on top of the stack, so a fast second tap
                        // does not pop the page below. Leaving stops the recording, as the
                        // hardware back does.
                        if (Navigation.NavigationStack.Count != 0 && Navigation.NavigationStack.Last().GetType
                            () == typeof(CallRecordPage))
                        {
                            player.Stop();
                            await Navigation.PopAsync();
                        }
                    })
                });

            Entry searchEntry = new Entry
            {
                Placeholder = "请输入关键字进行搜索",
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)),
                Effects =
                {
                    new TelmeVia.Effects.NoUnderlineEffect()
                },
                HeightRequest = ViewSizeEnum.EntryHeightRequest
            };
            // Turns the AiForms border effect on with a width of 0, alongside the no-underline
            // effect above.
            AiForms.Effects.Border.SetOn(searchEntry, true);
            AiForms.Effects.Border.SetWidth(searchEntry, 0);

            // Full reload for the typed keyword: page 1 replaces the list, under a blocking
            // loading mask that every path hides again.
            searchEntry.Completed += async (sender, args) =>
            {
                UserDialogs.Instance.ShowLoading(null, MaskType.Black);

                // The counters are reset before the request. If the request then fails, Total
                // stays 0, so load-more stops (any item count is >= 0) until a later load
                // succeeds, and the old rows remain on screen.
                this.pageIndex = 1;
                Total = 0;

                BaseListResponseModel<FSCdrInfo> response;
                try
                {
                    // Without a network no request is made, and the previous searchKey and list
                    // are kept.
                    if (CommonHelper.CheckHasNetwork())
                    {
                        // The entry's current text is sent as the keyword and kept, so load-more
                        // asks for more of the same search; refresh reads the entry again.
                        searchKey = searchEntry.Text;
                        response = await ApiService.GetFSCdrInfos(userId, searchKey, Token, PageSize, pageIndex);
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();

                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");

                        return;
                    }
                }
                catch (Exception e)
                {
                    UserDialogs.Instance.HideLoading();
                    await CommonHelper.HandleException(e);
                    return;
                }

                // The failure branches are checked in order: a general error code shows the
                // server's message; an expired token shows a re-login toast and clears the
                // session; a message containing the server's error phrase is replaced by a busy
                // notice; anything else shows the server's message. The other loaders repeat this
                // scheme.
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

                // A missing total counts as 0.
                Total = response.Total.GetValueOrDefault();

                // The CollectionView shows the EmptyView text only while its collection has no
                // items. Clearing it when there are rows keeps an old notice from coming back
                // later.
                if (Total == 0)
                {
                    collectionView.EmptyView = "无数据";
                }
                else
                {
                    collectionView.EmptyView = null;
                }

                // A new collection drops rows from earlier pages. It is then set as ItemsSource,
                // and load-more later appends to this same object.
                fSCdrInfoListViewModel.Entries = new ObservableCollection<FSCdrInfo>(response.Data);
                collectionView.ItemsSource = fSCdrInfoListViewModel.Entries;

                // pageIndex now names the next page to fetch. For example, after page 1 arrives it
                // holds 2, which load-more sends next.
                pageIndex++;

                UserDialogs.Instance.HideLoading();
            };

            // Icon column sized to its glyph; the entry takes the rest of the width.
            Grid searchGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition{Height=GridLength.Auto}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width=new GridLength(1,GridUnitType.Auto)},
                    new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)}
                }
            };

            // Android needs the "file#family" form for a bundled font; other platforms use the
            // family name alone.
            searchGrid.Children.Add(new Label
            {
                FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                Text = IconfontEnum.Search,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            }, 0, 0);
            searchGrid.Children.Add(searchEntry, 1, 0);

            collectionView.SelectionMode = SelectionMode.None;
            // Asks for the next page when only 2 items are left unshown, so loading starts before
            // the user reaches the bottom.
            collectionView.RemainingItemsThreshold = 2;
            collectionView.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 10 };

            // Appends the next page to the shown list. The isAdding flag keeps overlapping
            // threshold events from fetching the same page twice.
            collectionView.RemainingItemsThresholdReached += async (sender, e) =>
            {
                if (isAdding)
                {
                    return;
                }

                isAdding = true;

                // Null before any successful load, since ItemsSource is unset until then. With no
                // rows there is nothing to extend.
                IList<FSCdrInfo> items = collectionView.ItemsSource as IList<FSCdrInfo>;
                if (items == null || items.Count == 0)
                {
                    isAdding = false;
                    return;
                }

                // Stops once every record is present. For example, with Total 45 and 20 per page,
                // counts go 20, 40, 45, and at 45 no request is sent.
                if (items.Count >= Total)
                {
                    isAdding = false;
                    return;
                }

                UserDialogs.Instance.ShowLoading(null, MaskType.Black);

                BaseListResponseModel<FSCdrInfo> response;
                try
                {
                    if (CommonHelper.CheckHasNetwork())
                    {
                        // Sends searchKey, the keyword the shown list was loaded with, not the
                        // entry's current text.
                        response = await ApiService.GetFSCdrInfos(userId, searchKey, Token, PageSize, pageIndex);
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

                if (!response.IsSuccess)
                {
                    if (response.ErrorCode == ResponseCodeEnum.ErrorCode)
                    {
                        CommonHelper.ShortToast(response.Message);
                        UserDialogs.Instance.HideLoading();
                        isAdding = false;
                        return;
                    }

                    if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        UserDialogs.Instance.HideLoading();
                        isAdding = false;
                        CommonHelper.ClearSessionInfo();
                        return;
                    }

                    if (response.Message.Contains("出现错误"))
                    {
                        CommonHelper.ShortToast("系统正忙，请稍后再试");
                        UserDialogs.Instance.HideLoading();
                        isAdding = false;
                        return;
                    }
                    CommonHelper.ShortToast(response.Message);
                    UserDialogs.Instance.HideLoading();
                    isAdding = false;
                    return;
                }

                // Total is re-read on every page, so this check follows the server's latest count.
                Total = response.Total.GetValueOrDefault();

                if (Total == 0)
                {
                    collectionView.EmptyView = "无数据";
                }
                else
                {
                    collectionView.EmptyView = null;
                }

                // Adding to the ObservableCollection raises change events, so the list grows
                // without ItemsSource being reassigned.
                foreach (FSCdrInfo item in response.Data)
                {
                    items.Add(item);
                }

                // Advance only after success. A failed page is asked for again on the next
                // threshold event.
                pageIndex++;
                isAdding = false;

                UserDialogs.Instance.HideLoading();
            };

            // Builds one row view. The bindings resolve against the FSCdrInfo the CollectionView
            // assigns, and the tap handlers read that item when tapped, so a reused row acts on
            // its current record.
            collectionView.ItemTemplate = new DataTemplate(() =>
            {
                Label companyNameTitleLabel = new Label { Text = "公司名称", FontSize = 14 };
                Label companyNameLabel = new Label
                {
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.End
                };
                companyNameLabel.SetBinding(Label.TextProperty, "CustomerName");

                Label calleeTitleLabel = new Label { Text = "被叫号码", FontSize = 14 };
                Label calleeLabel = new Label
                {
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.End
                };
                calleeLabel.SetBinding(Label.TextProperty, "PseudoDestination_Number");

                Label durationTitleLabel = new Label { Text = "通话时长", FontSize = 14 };
                Label durationLabel = new Label
                {
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.End
                };
                // Billsec is passed through SecondConverter before display.
                durationLabel.SetBinding(Label.TextProperty, new Binding("Billsec", converter: new SecondConverter()));

                Label startTimeTitleLabel = new Label { Text = "拨打时间", FontSize = 14 };
                Label startTimeLabel = new Label
                {
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.End
                };
                // Start_Stamp is passed through TimeConverter before display.
                startTimeLabel.SetBinding(Label.TextProperty, new Binding("Start_Stamp", converter: new TimeConverter()));

                Label callerTitleLabel = new Label { Text = "拨打人", FontSize = 14 };
                Label callerLabel = new Label
                {
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.End
                };
                callerLabel.SetBinding(Label.TextProperty, "NickName");

                // Three rows: the record details, a separator line, then the two action buttons.
                Grid itemGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition{Height=GridLength.Auto},
                        new RowDefinition{Height=GridLength.Auto},
                        new RowDefinition{Height=GridLength.Auto}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)}
                    },
                    RowSpacing = 0,
                    BackgroundColor = Color.White
                };

                // Five title/value rows. Titles take their own width, and values fill the rest and
                // align right.
                Grid infoGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition{Height=GridLength.Auto},
                        new RowDefinition{Height=GridLength.Auto},
                        new RowDefinition{Height=GridLength.Auto},
                        new RowDefinition{Height=GridLength.Auto},
                        new RowDefinition{Height=GridLength.Auto}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{Width=new GridLength(1,GridUnitType.Auto)},
                        new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)}
                    },
                    RowSpacing = 10,
                    Padding = new Thickness(16, 0)
                };

                // Two equal halves for the listen and call buttons.
                Grid opGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition{Height=GridLength.Star}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
                        new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)}
                    },
                    ColumnSpacing = 0
                };

                StackLayout recordStackLayout = GetOpStackLayout(IconfontEnum.Op1_Play, "听录音");
                StackLayout callStackLayout = GetOpStackLayout(IconfontEnum.Op1_Phone, "打电话");

                TapGestureRecognizer recordTapGestureRecognizer = new TapGestureRecognizer();
                // Plays the row's recording. It downloads the file, loads it into the player,
                // shows the overlay, then starts playback and the position timer.
                recordTapGestureRecognizer.Tapped += async (sender, args) =>
                {
                    if (!CommonHelper.CheckHasNetwork())
                    {
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }

                    // The tapped StackLayout inherits the row's FSCdrInfo as its BindingContext.
                    FSCdrInfo currentItem = (FSCdrInfo)((StackLayout)sender).BindingContext;

                    if (!string.IsNullOrEmpty(currentItem.RecordUrl))
                    {
                        using (Stream stream = await DownLoadFielToMemoryStream(currentItem.RecordUrl))
                        {
                            // Null means either the request threw (isTimeOut is true and the
                            // exception was already handled) or the server answered 404. Only the
                            // 404 case gets the "recording no longer valid" toast.
                            if (stream == null)
                            {
                                if (!isTimeOut)
                                {
                                    CommonHelper.ShortToast("该通话录音已无效");
                                }
                                return;
                            }

                            // A file the player cannot load is logged to the server, and the
                            // overlay stays hidden.
                            try
                            {
                                player.Load(stream);
                            }
                            catch (Exception ex)
                            {
                                await ApiService.AddLog(ex);
                                CommonHelper.ShortToast("录音暂时无法播放，请稍后再试");
                                return;
                            }

                            // The overlay appears only after a successful Load.
                            contentView.IsVisible = true;
                        }

                        player.Play();
                        // Maximum is set before Value is reset. If the slider still holds an
                        // earlier position, setting it to 0 raises SliderValueChanged, which seeks
                        // to the start.
                        slider.Maximum = player.Duration;
                        slider.Value = 0;

                        // Every 0.5 s, copies the player position into the slider. The handler is
                        // removed around the write so the update does not seek back. Returning
                        // IsPlaying ends the timer once playback stops, pauses or finishes.
                        Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
                        {
                            slider.ValueChanged -= SliderValueChanged;
                            slider.Value = player.CurrentPosition;
                            slider.ValueChanged += SliderValueChanged;
                            return player.IsPlaying;
                        });

                        // Shows the pseudo number, the same one the row displays.
                        dialogCalleeLabel.Text = "被叫号码" + currentItem.PseudoDestination_Number;
                    }
                    else
                    {
                        CommonHelper.ShortToast("该通话无录音");
                    }
                };

                TapGestureRecognizer callTapGestureRecognizer = new TapGestureRecognizer();
                callTapGestureRecognizer.Tapped += async (sender, args) =>
                {
                    FSCdrInfo currentItem = (FSCdrInfo)((StackLayout)sender).BindingContext;
                    string phone = currentItem.Destination_Number;
                    string pseudoPhone = currentItem.PseudoDestination_Number;
                    // "1" routes through the call center, and "2" dials the real number directly.
                    // Any other value makes the tap do nothing.
                    string callSetting = SettingsHelper.CallSetting;

                    if (callSetting == "1")
                    {
                        // Contacts permission is required before the call-center number can be
                        // saved as a contact.
                        var permissionResults = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Contacts);
                        if (permissionResults[Permission.Contacts] != PermissionStatus.Granted)
                        {
                            CommonHelper.ShortToast("请先授予通讯录的权限");
                            return;
                        }

                        BaseResponseModel<string> responseData;
                        try
                        {
                            if (CommonHelper.CheckHasNetwork())
                            {
                                // Sends the real destination number. On success, Data carries the
                                // number that is then stored as a contact.
                                responseData = await ApiService.InvokeCallCenter(currentItem.CustomerID, phone, currentItem.FromSourceType, Token);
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

                        // Saves the returned number under the company name via the platform
                        // IUserContactsService.
                        await DependencyService.Get<IUserContactsService>().AddContact(PersonalData.CompanyName, responseData.Data);

                        // Pushes CallingPage only if it is not already the top modal, so repeated
                        // taps open it once. It shows the pseudo number and opens without
                        // animation.
                        if (Navigation.ModalStack.Count == 0 || Navigation.ModalStack.Last().GetType() != typeof(CallingPage))
                        {
                            await Navigation.PushModalAsync(new CallingPage(pseudoPhone, currentItem.CustomerID, currentItem.FromSourceType), false);
                        }
                    }
                    else if (callSetting == "2")
                    {
                        // On Android the user confirms the real number first, and the phone
                        // permission is checked and requested only if it is missing.
                        if (Device.RuntimePlatform == "Android")
                        {
                            ConfirmConfig confirmConfig = new ConfirmConfig
                            {
                                Message = string.Format("确定要拨打:{0}吗?", phone),
                                OkText = "确定",
                                CancelText = "取消"
                            };

                            if (await UserDialogs.Instance.ConfirmAsync(confirmConfig))
                            {
                                PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);
                                if (status != PermissionStatus.Granted)
                                {
                                    status = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Phone))[Permission.Phone];
                                }

                                // Granted dials. Unknown ends silently. Any other status shows a
                                // toast asking for the phone permission.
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
                            // Other platforms dial at once, with no confirmation or permission
                            // step here.
                            DependencyService.Get<IPhoneCallService>().MakeQuickCall(phone);
                        }
                    }
                };

                // Each row gets its own recognizers, which read the row's BindingContext when
                // tapped.
                recordStackLayout.GestureRecognizers.Add(recordTapGestureRecognizer);
                callStackLayout.GestureRecognizers.Add(callTapGestureRecognizer);

                opGrid.Children.Add(recordStackLayout, 0, 0);
                opGrid.Children.Add(callStackLayout, 1, 0);

                infoGrid.Children.Add(companyNameTitleLabel, 0, 0);
                infoGrid.Children.Add(companyNameLabel, 1, 0);
                infoGrid.Children.Add(calleeTitleLabel, 0, 1);
                infoGrid.Children.Add(calleeLabel, 1, 1);
                infoGrid.Children.Add(durationTitleLabel, 0, 2);
                infoGrid.Children.Add(durationLabel, 1, 2);
                infoGrid.Children.Add(startTimeTitleLabel, 0, 3);
                infoGrid.Children.Add(startTimeLabel, 1, 3);
                infoGrid.Children.Add(callerTitleLabel, 0, 4);
                infoGrid.Children.Add(callerLabel, 1, 4);

                // Details in row 0, a 1-unit separator in row 1, and the actions in row 2.
                itemGrid.Children.Add(infoGrid, 0, 0);
                itemGrid.Children.Add(new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = Color.FromHex(ColorEnum.SeparatorColor),
                    Margin = new Thickness(0, 10, 0, 0)
                }, 0, 1);
                itemGrid.Children.Add(opGrid, 0, 2);

                // The row grid is wrapped in a zero-spacing StackLayout that the template returns.
                return new StackLayout
                {
                    Children = { itemGrid },
                    Spacing = 0
                };
            });

            // Wraps the list so a pull gesture runs the Command below.
            RefreshView refreshView = new RefreshView
            {
                Content = collectionView
            };

            // Same reload as search, but it uses the RefreshView's spinner instead of the loading
            // mask. Every exit path sets IsRefreshing to false, or the spinner would keep turning.
            refreshView.Command = new Command(async () =>
            {

                this.pageIndex = 1;
                Total = 0;

                BaseListResponseModel<FSCdrInfo> response;
                try
                {
                    if (CommonHelper.CheckHasNetwork())
                    {
                        searchKey = searchEntry.Text;
                        response = await ApiService.GetFSCdrInfos(userId, searchKey, Token, PageSize, pageIndex);
                    }
                    else
                    {
                        refreshView.IsRefreshing = false;

                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");

                        return;
                    }
                }
                catch (Exception e)
                {
                    refreshView.IsRefreshing = false;
                    await CommonHelper.HandleException(e);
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

                Total = response.Total.GetValueOrDefault();

                if (Total == 0)
                {
                    collectionView.EmptyView = "无数据";
                }
                else
                {
                    collectionView.EmptyView = null;
                }

                // Replaces the list with page 1, as search does, and pageIndex then points at page
                // 2.
                fSCdrInfoListViewModel.Entries = new ObservableCollection<FSCdrInfo>(response.Data);
                collectionView.ItemsSource = fSCdrInfoListViewModel.Entries;

                pageIndex++;

                refreshView.IsRefreshing = false;
            });

            // Search bar, a thin divider, then the refreshable list filling the rest.
            StackLayout contentLayout = new StackLayout
            {
                Children =
                {
                    searchGrid,

                    new BoxView
                    {
                        HeightRequest=ViewSizeEnum.SearchDataSepHeightRequest,
                        HorizontalOptions=LayoutOptions.FillAndExpand,
                        Color=Color.FromHex("#D8D8DA")
                    },

                    refreshView
                },
                Spacing = 0
            };

            // Overlay card. Four columns weighted 2:3:3:2 give the button a 2/10 share, the slider
            // 6/10 and cancel 2/10. Row 0 holds the callee line and row 1 the controls.
            Grid mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition{Height=new GridLength(1,GridUnitType.Star)},
                    new RowDefinition{Height=new GridLength(1,GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width=new GridLength(2,GridUnitType.Star)},
                    new ColumnDefinition{Width=new GridLength(3,GridUnitType.Star)},
                    new ColumnDefinition{Width=new GridLength(3,GridUnitType.Star)},
                    new ColumnDefinition{Width=new GridLength(2,GridUnitType.Star)}
                },

                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Margin = new Thickness(10, 0),
                Padding = 10
            };

            // Starts on the pause glyph because the overlay only opens once playback has begun.
            // The glyph shows which action a tap performs.
            Label buttonLabel = new Label
            {
                FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                Text = IconfontEnum.AudioPause,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) * 1.5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            Label cancelLabel = new Label
            {
                Text = "取消",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            cancelLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Cancel stops the player, which also ends the slider timer, since its next
                    // tick sees IsPlaying false. The glyph goes back to pause, as the next
                    // recording starts playing.
                    player.Stop();
                    contentView.IsVisible = false;
                    buttonLabel.Text = IconfontEnum.AudioPause;
                })
            });

            buttonLabel.GestureRecognizers.Add(
                new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        // The start glyph means playback is paused, so a tap resumes it. The timer
                        // is started again because the earlier one ended when IsPlaying went
                        // false.
                        if (buttonLabel.Text == IconfontEnum.AudioStart)
                        {
                            player.Play();
                            buttonLabel.Text = IconfontEnum.AudioPause;
                            Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
                            {
                                slider.ValueChanged -= SliderValueChanged;
                                slider.Value = player.CurrentPosition;
                                slider.ValueChanged += SliderValueChanged;
                                return player.IsPlaying;
                            });
                        }
                        else
                        {
                            // Pausing makes the running timer's next tick return false, which
                            // stops it.
                            player.Pause();
                            buttonLabel.Text = IconfontEnum.AudioStart;
                        }
                    })
                });

            // Callee line across all four columns of row 0; the right and bottom bounds are
            // exclusive, so 0–4 and 0–1.
            mainGrid.Children.Add(
                  new StackLayout
                  {
                      Children = { dialogCalleeLabel },
                      BackgroundColor = Color.Gray
                  },
                  0, 4, 0, 1);

            mainGrid.Children.Add(buttonLabel, 0, 1);

            // Slider spans columns 1 and 2 of row 1.
            mainGrid.Children.Add(slider, 1, 3, 1, 2);

            // Cancel sits in the last column of row 1.
            mainGrid.Children.Add(cancelLabel, 3, 4, 1, 2);

            contentView.Content = mainGrid;

            AbsoluteLayout absoluteLayout = new AbsoluteLayout();

            // Both children get the proportional rectangle (0, 0, 1, 1) with all flags, so each
            // fills the page. The overlay, added second, is drawn above the list.
            absoluteLayout.Children.Add(contentLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            absoluteLayout.Children.Add(contentView, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            Content = absoluteLayout;

            InitializeComponent();
        }

        /// <summary>
        /// Loads page 1 with an empty keyword the first time the page appears. pageIndex is used as
        /// it stands, not reset. isFirstTime is cleared on every path, including failures, so later
        /// a pull-to-refresh or a search is what reloads.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (isFirstTime)
            {
                UserDialogs.Instance.ShowLoading(null, MaskType.Black);

                var userId = PersonalData.UserId;

                BaseListResponseModel<FSCdrInfo> response;
                try
                {
                    if (CommonHelper.CheckHasNetwork())
                    {
                        // Sends "" here, while searchKey stays null until a search or refresh, so
                        // load-more after this first load sends null.
                        response = await ApiService.GetFSCdrInfos(userId, "", Token, PageSize, pageIndex);
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        isFirstTime = false;

                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");

                        return;
                    }
                }
                catch (Exception e)
                {
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    await CommonHelper.HandleException(e);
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

                    if (response.ErrorCode == ResponseCodeEnum.TokenExpeiredCode)
                    {
                        CommonHelper.ShortToast("登录状态失效，请重新登录");
                        UserDialogs.Instance.HideLoading();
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
                    CommonHelper.ShortToast(response.Message);
                    UserDialogs.Instance.HideLoading();
                    isFirstTime = false;
                    return;
                }

                Total = response.Total.GetValueOrDefault();

                if (Total == 0)
                {
                    collectionView.EmptyView = "无数据";
                }
                else
                {
                    collectionView.EmptyView = null;
                }

                fSCdrInfoListViewModel.Entries = new ObservableCollection<FSCdrInfo>(response.Data);
                collectionView.ItemsSource = fSCdrInfoListViewModel.Entries;

                // From here load-more continues with the next page.
                pageIndex++;

                UserDialogs.Instance.HideLoading();

                isFirstTime = false;
            }
            // The base handler runs after the first load completes, or right away on later
            // appearances.
            base.OnAppearing();
        }

        /// <summary>
        /// Stops playback when the hardware back button is used, then defers to the base result for
        /// whether navigation proceeds.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            player.Stop();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Fetches a recording into memory for the player. It returns null when the request throws,
        /// and sets isTimeOut so the caller can skip its own toast, or when the server answers 404.
        /// </summary>
        private async Task<MemoryStream> DownLoadFielToMemoryStream(string url)
        {
            // A new client and handler are created for each download.
            HttpClient client = new HttpClient(new HttpClientHandler());

            // Blocking mask with a loading message. It is hidden on every path before the body is
            // read.
            UserDialogs.Instance.ShowLoading("录音加载中...", MaskType.Black);

            HttpResponseMessage response = null;

            try
            {
                // isTimeOut is cleared only when a response arrives, so it reflects just the
                // latest download.
                response = await client.GetAsync(url);
                isTimeOut = false;
            }
            catch (Exception e)
            {
                // Any exception from the request sets the flag, not only a timeout.
                isTimeOut = true;
                UserDialogs.Instance.HideLoading();
                await CommonHelper.HandleException(e);
                return null;
            }

            UserDialogs.Instance.HideLoading();

            // Only 404 turns into null here. Other statuses go on to have their body read.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }

            MemoryStream memoryStream = null;

            // GetAsync with its default option has already buffered the whole body, so the content
            // stream can report Length and the buffer is sized to it in one go.
            using (Stream stream = await response.Content.ReadAsStreamAsync())
            {
                byte[] buffer = new byte[stream.Length];
                int total = 0;
                int actualLength = 0;
                do
                {
                    // Each Read fills from offset total. For example, with Length 10000, a first
                    // read of 8192 is followed by a request for 1808; after that the count asked
                    // for is 0, Read returns 0 and the loop ends.
                    actualLength = stream.Read(buffer, total, buffer.Length - total);
                    total += actualLength;
                } while (actualLength > 0);

                // The stream wraps the filled buffer at position 0, ready for player.Load.
                memoryStream = new MemoryStream(buffer);
            }
            return memoryStream;
        }

        /// <summary>
        /// Seeks when the user moves the slider. The timer's own updates never reach here because
        /// they detach this handler first.
        /// </summary>
        private void SliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            // No seek is made when the value equals the track duration.
            if (slider.Value != player.Duration)
            {
                player.Seek(slider.Value);
            }
        }

        /// <summary>
        /// Builds one action button: an icon glyph and a caption side by side in the shared
        /// operation color.
        /// </summary>
        private StackLayout GetOpStackLayout(string iconfont, string op)
        {
            StackLayout scanStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 10),
            };
            // Both labels expand and split the width. The icon text aligns to its end and the
            // caption to its start, so the pair meets at the middle of the cell.
            Label label = new Label
            {
                FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                Text = iconfont,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromHex(ColorEnum.NormalOpColor),
            };

            // Caption text next to the icon, such as the listen or call label.
            Label opLabel = new Label
            {
                Text = op,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromHex(ColorEnum.NormalOpColor)
            };

            scanStackLayout.Children.Add(label);
            scanStackLayout.Children.Add(opLabel);

            return scanStackLayout;
        }
    }
}

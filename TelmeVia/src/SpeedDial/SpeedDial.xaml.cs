/*
 * Builds a dialer page in code after InitializeComponent: a list of shortcut rows that open other
 * pages, with a numeric keypad overlay above it. The overlay starts hidden. A floating button in
 * the bottom-right corner shows it, and a tap on the keypad area hides it again. The key labels
 * from GetLabel and the delete icon edit the shared numberEntry. The dial button reads that same
 * text, cleans and checks it, then takes one of two routes chosen by SettingsHelper.CallSetting: a
 * request through ApiService followed by a modal CallingPage, or the device dialer. Permission
 * requests through Plugin.Permissions guard the contact and phone steps.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using TelmeVia.CustomControl;
using TelmeVia.Customer;
using TelmeVia.Effects;
using TelmeVia.Helpers;
using TelmeVia.Mine;
using TelmeVia.Model;
using TelmeVia.Services;
using TelmeVia.Utilities.Enum;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia.SpeedDial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpeedDial : BaseContentPage
    {
        /// <summary>
        /// Layout fields assigned once in the constructor. stackLayout holds the number entry and
        /// delete icon, dialStackLayout holds the dial button, and wrapStackLayout stacks the
        /// keypad grid above the dial row.
        /// </summary>
        public StackLayout stackLayout;
        public StackLayout dialStackLayout;
        public StackLayout wrapStackLayout;
        /// <summary>
        /// Holds the number being dialed. Key taps append to it, the delete icon and clear key
        /// shorten or reset it, and the dial tap reads it.
        /// </summary>
        public SoftkeyboardDisabledEntry numberEntry;

        /// <summary>
        /// Builds the whole view tree by hand. The order in which views are added to the final
        /// AbsoluteLayout sets which one is drawn on top.
        /// </summary>
        public SpeedDial()
        {
            InitializeComponent();
            BackgroundColor = Color.FromHex(ColorEnum.TabChildBackColor);
            // Each of the five items carries a Title that the tap handler below compares by exact
            // string equality. A title changed here must be changed in the handler as well, or its
            // row stops navigating.
            CollectionView collectionView = new CollectionView();
            collectionView.ItemsSource = new ListItem[]
            {
                new ListItem()
                {
                    Title = "我的任务",
                    FontImageSource = new FontImageSource()
                    {
                        Size = ViewSizeEnum.SubMenuIconSize,
                        FontFamily = Device.RuntimePlatform=="Android"?"iconfont.ttf#iconfont":"iconfont",
                        Glyph = IconfontEnum.MineCustomer,
                        Color = Color.FromHex("#7CC8E6")
                    }
                },
                new ListItem()
                {
                    Title = "企业通讯录",
                    FontImageSource = new FontImageSource()
                    {
                        Size = ViewSizeEnum.SubMenuIconSize,
                        FontFamily = Device.RuntimePlatform=="Android"?"iconfont.ttf#iconfont":"iconfont",
                        Glyph = IconfontEnum.MineCustomerResource,
                        Color = Color.FromHex("#F8D471")
                    }
                },
                new ListItem()
                {
                    Title = "通话记录",
                    FontImageSource = new FontImageSource()
                    {
                        Size = ViewSizeEnum.SubMenuIconSize,
                        FontFamily = Device.RuntimePlatform=="Android"?"iconfont.ttf#iconfont":"iconfont",
                        Glyph = IconfontEnum.CallRecord,
                        Color = Color.FromHex("#EE7F50")
                    }
                },
                new ListItem()
                {
                    Title = ListItemTitleEnum.CRMPhoneBook,
                    FontImageSource = new FontImageSource()
                    {
                        Size = ViewSizeEnum.SubMenuIconSize,
                        FontFamily = Device.RuntimePlatform=="Android"?"iconfont.ttf#iconfont":"iconfont",
                        Glyph = IconfontEnum.PhoneBook,
                        Color = Color.FromHex("#5BB3F2")
                    }
                },
                new ListItem()
                {
                    Title = ListItemTitleEnum.MobilePhoneBook,
                    FontImageSource = new FontImageSource()
                    {
                        Size = ViewSizeEnum.SubMenuIconSize,
                        FontFamily = Device.RuntimePlatform=="Android"?"iconfont.ttf#iconfont":"iconfont",
                        Glyph = IconfontEnum.PhoneBook,
                        Color = Color.FromHex("#A7E6B7")
                    }
                }
            };
            // With selection off, rows are never left highlighted. Navigation comes from the
            // TapGestureRecognizer attached to each row's grid, not from selection events.
            collectionView.SelectionMode = SelectionMode.None;
            collectionView.ItemTemplate = new DataTemplate(() =>
            {
                // Each row is a two-row, three-column grid one eleventh of screenHeight tall.
                // Columns are split 2:7:1, so a 360-unit-wide list gives the icon, title and arrow
                // columns 72, 252 and 36 units.
                Grid grid = new Grid()
                {
                    RowDefinitions =
                    {
                        new RowDefinition()
                        {
                            Height = new GridLength(1,GridUnitType.Star)
                        },
                        new RowDefinition()
                        {
                            Height = new GridLength(1,GridUnitType.Auto)
                        },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition()
                        {
                            Width = new GridLength(2,GridUnitType.Star)
                        },
                        new ColumnDefinition()
                        {
                            Width = new GridLength(7,GridUnitType.Star)
                        },
                        new ColumnDefinition()
                        {
                            Width = new GridLength(1,GridUnitType.Star)
                        }
                    },
                    HeightRequest = screenHeight / 11
                };

                Image image = new Image()
                {
                    HeightRequest = 50
                };
                // The icon and title bind to each ListItem's FontImageSource and Title, so glyph,
                // color and text come from the item rather than the template.
                image.SetBinding(Image.SourceProperty, "FontImageSource");
                Label label = new Label()
                {
                    HeightRequest = 50,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, "Title");
                Label arrow = new Label()
                {
                    FontFamily = Device.RuntimePlatform=="Android"?"iconfont.ttf#iconfont":"iconfont",
                    Text = IconfontEnum.Forward,
                    TextColor = Color.FromHex("#A4A4A4"),
                    FontSize = ViewSizeEnum.SubMenuforwardSize,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0,0,10,0)
                };

                // This Add overload takes left, right, top and bottom with exclusive right and
                // bottom edges. The icon spans column 0 across both rows and the title sits in
                // column 1, row 0. The separator covers columns 1–2 of row 1, and the arrow takes
                // column 2, row 0.
                grid.Children.Add(image,0,1,0,2);
                grid.Children.Add(label,1,2,0,1);
                grid.Children.Add(new BoxView()
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = Color.FromHex(ColorEnum.SeparatorColor)
                },1,3,1,2);
                grid.Children.Add(arrow,2,3,0,1);
                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                // The tapped ListItem is recovered from the grid's BindingContext, which the
                // CollectionView sets per row. A title matching none of the branches is ignored.
                tapGesture.Tapped += async (sender, args) =>
                {
                    ListItem item = (ListItem) ((Grid) sender).BindingContext;
                    if (item.Title == "企业通讯录")
                    {
                        // Push only when the target page is not already on top, so quick repeated
                        // taps do not stack duplicates. The same rule applies to the other
                        // shortcuts.
                        if (Navigation.NavigationStack.Count == 0 ||
                            Navigation.NavigationStack.Last().GetType() != typeof(CustomerMain))
                        {
                            await Navigation.PushAsync(new CustomerMain());
                        }
                    }
                    else if (item.Title == "我的任务")
                    {
                        if (Navigation.NavigationStack.Count == 0 ||
                            Navigation.NavigationStack.Last().GetType() != typeof(MineTask))
                        {
                            await Navigation.PushAsync(new MineTask());
                        }
                    }
                    else if (item.Title == "通话记录")
                    {
                        if (Navigation.NavigationStack.Count == 0 ||
                            Navigation.NavigationStack.Last().GetType() != typeof(CallRecordPage))
                        {
                            await Navigation.PushAsync(new CallRecordPage());
                        }
                    }
                    else if (item.Title == ListItemTitleEnum.CRMPhoneBook)
                    {
                        if (Navigation.NavigationStack.Count == 0 ||
                            Navigation.NavigationStack.Last().GetType() != typeof(CRMPhoneBook))
                        {
                            await Navigation.PushAsync(new CRMPhoneBook());
                        }
                    }
                    else if (item.Title == ListItemTitleEnum.MobilePhoneBook)
                    {
                        // The phone-book shortcut asks for Contacts permission first. If it is not
                        // granted, it shows a toast and stops before reading any contacts; the
                        // result dictionary is read by the same permission key.
                        var permissionResults = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Contacts);
                        if (permissionResults[Permission.Contacts] != PermissionStatus.Granted)
                        {
                            CommonHelper.ShortToast("请先授予通讯录的权限");
                            return;
                        }
                        // All device contacts are loaded before the stack check, so this fetch
                        // runs even when MobilePhoneBook is already on top. The list is wrapped in
                        // an ObservableCollection before being passed to the new page.
                        var contacts = await DependencyService.Get<IUserContactsService>().GetAllContacts();
                        if (Navigation.NavigationStack.Count == 0 ||
                            Navigation.NavigationStack.Last().GetType() != typeof(MobilePhoneBook))
                        {
                            await Navigation.PushAsync(new MobilePhoneBook(new System.Collections.ObjectModel.ObservableCollection<PhoneBook>(contacts)));
                        }
                    }
                };
                grid.GestureRecognizers.Add(tapGesture);
                return grid;
            });
            // Row 0 is a star row that absorbs spare height and pushes the keypad to the bottom,
            // while rows 1–10 size to their content. Columns 0, 2 and 4 share the width equally
            // for keys, and auto columns 1 and 3 hold the 1-unit vertical separators.
            Grid mainGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition(){Height = new GridLength(1,GridUnitType.Star)},
                    new RowDefinition(){Height = new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition(){Height = new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition(){Height = new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition(){Height = new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition(){Height = new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition(){Height = new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition(){Height = new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition(){Height = new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition(){Height = new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition(){Height = new GridLength(1,GridUnitType.Auto)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition(){Width = new GridLength(1,GridUnitType.Auto)},
                    new ColumnDefinition(),
                    new ColumnDefinition(){Width = new GridLength(1,GridUnitType.Auto)},
                    new ColumnDefinition()
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // The number bar sits in row 1 across all five columns. On iOS it gets 10 units of
            // padding above and below.
            stackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("#EDEDED")
            };
            if (Device.RuntimePlatform == "iOS")
            {
                stackLayout.Padding = new Thickness(0, 10, 0, 10);
            }
            // Text starts as an empty string rather than null, so the first key tap appends to ""
            // and the delete handler can read Length safely.
            numberEntry = new SoftkeyboardDisabledEntry()
            {
                Text = "",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16.8
            };
            numberEntry.Effects.Add(new NoUnderlineEffect());
            numberEntry.Effects.Add(new TextAlignEffect()
            {
                AlignType = "center"
            });
            numberEntry.Effects.Add(new NoBorderEffect());
            Label deleteLab = new Label()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 0, 10, 0),
                Text = IconfontEnum.Cancel,
                FontFamily = Device.RuntimePlatform=="Android"?"iconfont.ttf#iconfont":"iconfont",
                FontSize = 25
            };
            // Delete drops the last character, so "1380" becomes "138" and "1" becomes the empty
            // string. On an empty entry neither branch runs and the text stays as it is.
            TapGestureRecognizer deleteTap = new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    string temp = numberEntry.Text;
                    if (temp.Length > 1)
                        numberEntry.Text = numberEntry.Text.Substring(0, numberEntry.Text.Length - 1);
                    else if (temp.Length == 1)
                    {
                        numberEntry.Text = numberEntry.Text.Substring(0, numberEntry.Text.Length - 1);
                    }
                })
            };
            deleteLab.GestureRecognizers.Add(deleteTap);
            stackLayout.Children.Add(numberEntry);
            stackLayout.Children.Add(deleteLab);
            // Keypad rows: 1 is the number bar, 2 a separator, 3/5/7/9 hold keys, and 4/6/8/10
            // hold horizontal separators. The vertical separators added next use a bottom edge of
            // 10, which is exclusive, so they run through rows 2 to 9 between every key row.
            mainGrid.Children.Add(stackLayout, 0, 5, 1, 2);
            mainGrid.Children.Add(new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex(ColorEnum.SeparatorColor)
            }, 0, 5, 2, 3);
            // The two-int Add overload takes column then row, so "1" lands in column 0, row 3. The
            // remaining keys follow the same pattern of columns 0/2/4 and rows 3/5/7/9.
            mainGrid.Children.Add(GetLabel("1"), 0, 3);
            mainGrid.Children.Add(new BoxView()
            {
                WidthRequest = 1,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex(ColorEnum.SeparatorColor)
            }, 1, 2, 2, 10);
            mainGrid.Children.Add(GetLabel("2"), 2, 3);
            mainGrid.Children.Add(new BoxView()
            {
                WidthRequest = 1,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex(ColorEnum.SeparatorColor)
            }, 3, 4, 2, 10);
            mainGrid.Children.Add(GetLabel("3"), 4, 3);
            mainGrid.Children.Add(new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex(ColorEnum.SeparatorColor)
            }, 0, 5, 4, 5);
            mainGrid.Children.Add(GetLabel("4"), 0, 5);
            mainGrid.Children.Add(GetLabel("5"), 2, 5);
            mainGrid.Children.Add(GetLabel("6"), 4, 5);
            mainGrid.Children.Add(new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex(ColorEnum.SeparatorColor)
            }, 0, 5, 6, 7);
            mainGrid.Children.Add(GetLabel("7"), 0, 7);
            mainGrid.Children.Add(GetLabel("8"), 2, 7);
            mainGrid.Children.Add(GetLabel("9"), 4, 7);
            mainGrid.Children.Add(new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex(ColorEnum.SeparatorColor)
            }, 0, 5, 8, 9);
            // The bottom row holds "*", "0" and the 清空 key. "*" is appended like a digit but is
            // stripped out again before dialing.
            mainGrid.Children.Add(GetLabel("*"), 0, 9);
            mainGrid.Children.Add(GetLabel("0"), 2, 9);
            mainGrid.Children.Add(GetLabel("清空"), 4, 9);
            mainGrid.Children.Add(new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex(ColorEnum.SeparatorColor)
            }, 0, 5, 10, 11);
            // Aligned to the end so the dial button sits below the keypad grid inside
            // wrapStackLayout.
            dialStackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End
            };
            // The dial button is a 120-unit-wide rounded frame centred in its row, with a phone
            // glyph as its content.
            Frame dialFrame = new Frame()
            {
                Content = new Label()
                {
                    TextColor = Color.White,
                    Text = IconfontEnum.Dial,
                    Padding = new Thickness(5,0,0,0),
                    FontFamily = Device.RuntimePlatform=="Android"?"iconfont.ttf#iconfont":"iconfont",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 40
                },
                WidthRequest = 120,
                Padding = 0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                BackgroundColor = Color.FromHex("#2196F3"),
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 22,
                Margin = new Thickness(0,0,0,8)
            };
            TapGestureRecognizer dialTap = new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    // The number is cleaned by removing every character that is not a word
                    // character, '.', '@' or '-', then it must be 6 to 18 ASCII digits. For
                    // example, "138 0013 8000" loses its spaces and passes as 11 digits. "*123"
                    // becomes "123" and fails on length, and "010-1234567" keeps its '-' and
                    // fails.
                    string phone = numberEntry.Text;
                    Regex phonePattern = new System.Text.RegularExpressions.Regex(@"^[0-9]{6,18}$");
                    phone = System.Text.RegularExpressions.Regex.Replace(phone, @"[^\w\.@-]", "");
                    if (string.IsNullOrWhiteSpace(phone) || !phonePattern.IsMatch(phone))
                    {
                        CommonHelper.ShortToast("号码格式不正确，请重新输入");
                        return;
                    }
                    // A CallSetting value other than "1" or "2" matches neither branch, and the
                    // tap does nothing after validation.
                    string callSetting = SettingsHelper.CallSetting;
                    if (callSetting == "1")//1:加密外呼  2:原生外呼
                    {
                        // Contacts permission is required on this route because a contact is
                        // written after a successful response. If it is denied, a
                        // platform-specific hint is shown and the tap ends before any request is
                        // sent.
                        var check = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Contacts);
                        if (check[Permission.Contacts] != PermissionStatus.Granted)
                        {
                            if (Device.RuntimePlatform == "Android")
                            {
                                CommonHelper.ShortToast("请先授予通讯录的权限");
                            }
                            else if (Device.RuntimePlatform == "iOS")
                            {
                                CommonHelper.ShortToast("请在iPhone的\"设置-销售加\"中允许访问通讯录");
                            }

                            return;
                        }

                        // Without a network the handler shows a toast and returns. Any exception
                        // from InvokeCallCenter goes to CommonHelper.HandleException and ends the
                        // tap, so the checks below run only after InvokeCallCenter has returned.
                        BaseResponseModel<string> responseData = null;
                        try
                        {
                            if(CommonHelper.CheckHasNetwork())
                            responseData = await ApiService.InvokeCallCenter(null,phone,CallType.Direct,Token);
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

                        // Failures are handled in this order. A generic error code shows the
                        // server message. An expired token shows a login hint and clears the
                        // session through CommonHelper.ClearSessionInfo. Any other failure shows a
                        // fixed busy message when the server message contains "出现错误", or the
                        // server message itself otherwise. Every failure returns before a contact
                        // is written.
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
                            }
                            else
                            {
                                CommonHelper.ShortToast(responseData.Message);
                            }

                            return;
                        }

                        // On success, the returned Data is stored as a device contact under
                        // PersonalData.CompanyName. CallingPage is then pushed modally without
                        // animation unless it is already the top modal page, the same duplicate
                        // guard the list shortcuts use on the navigation stack.
                        await DependencyService.Get<IUserContactsService>().AddContact(PersonalData.CompanyName,
                            responseData.Data);
                        if (Navigation.ModalStack.Count == 0 ||
                            Navigation.ModalStack.Last().GetType() != typeof(CallingPage))
                            await Navigation.PushModalAsync(new CallingPage(phone, null, CallType.Direct), false);
                    }
                    else if (callSetting == "2")
                    {
                        //拨打电话
                        if (Device.RuntimePlatform == "Android")
                        {
                            // On Android the user must confirm the number first; cancelling ends
                            // the tap without a message.
                            var config = new ConfirmConfig
                            {
                                Message = $"确定要拨打:{phone}吗?",
                                OkText = "确定",
                                CancelText = "取消"
                            };
                            var confirmTel = await UserDialogs.Instance.ConfirmAsync(config);
                            if (confirmTel) //用户点击确认
                            {
                                // Phone permission is requested only when the check finds it is
                                // not granted. Granted places the call through
                                // IPhoneCallService.MakeQuickCall. Unknown ends with neither a
                                // call nor a toast, and any other status shows a toast.
                                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);
                                if (status != PermissionStatus.Granted)
                                {
                                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Phone); //申请权限
                                    status = results[Permission.Phone];
                                }

                                if (status == PermissionStatus.Granted) //用户赋予了权限
                                {
                                    DependencyService.Get<IPhoneCallService>().MakeQuickCall(phone);
                                }
                                else if (status != PermissionStatus.Unknown) //用户没有赋予权限
                                {
                                    CommonHelper.ShortToast("请先授予拨打电话的权限");
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // Other platforms skip both the confirmation and the permission check
                            // and hand the cleaned number straight to MakeQuickCall.
                            DependencyService.Get<IPhoneCallService>().MakeQuickCall(phone);
                        }
                    }
                })
            };
            dialFrame.GestureRecognizers.Add(dialTap);
            dialStackLayout.Children.Add(dialFrame);
            TapGestureRecognizer dialAreaTap = new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    
                })
            };
            dialStackLayout.GestureRecognizers.Add(dialAreaTap);
            // This floating keypad glyph is where the overlay is made visible. It is padded 20
            // units away from the right and bottom edges of its 100x100 box.
            Label dialPad = new Label()
            {
                FontFamily = Device.RuntimePlatform=="Android"?"iconfont.ttf#iconfont":"iconfont",
                Text = IconfontEnum.DialPad,
                TextColor = Color.FromHex("#A4A4A4"),
                FontSize = 60,
                Padding = new Thickness(0,0,20,20),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End
            };
            // Wraps the keypad grid and dial row so that one tap recognizer on this stack can hide
            // the overlay.
            wrapStackLayout = new StackLayout()
            {
                Children =
                {
                    mainGrid,
                    dialStackLayout
                },
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The #C0FFFFFF background carries an alpha byte, so the overlay is mostly opaque
            // white and the list shows faintly behind it. It starts hidden so the page opens on
            // the list.
            ContentView contentView= new ContentView()
            {
                Content = wrapStackLayout,
                BackgroundColor = Color.FromHex("#C0FFFFFF"),
                IsVisible = false
            };
            // A tap on the keypad area hides the overlay and shows the keypad button again.
            // showKeypadTap does the reverse, so only one of the two is visible at a time.
            TapGestureRecognizer hideKeypadTap = new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    contentView.IsVisible = false;
                    dialPad.IsVisible = true;
                })
            };
            wrapStackLayout.GestureRecognizers.Add(hideKeypadTap);
            TapGestureRecognizer showKeypadTap = new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    contentView.IsVisible = true;
                    dialPad.IsVisible = false;
                })
            };
            dialPad.GestureRecognizers.Add(showKeypadTap);

            // Later children are drawn on top. The list fills the page, and the overlay covers it
            // completely when visible. The 100x100 button is anchored at proportional position
            // (1,1), so its right and bottom edges meet the page's bottom-right corner.
            AbsoluteLayout absoluteLayout = new AbsoluteLayout(){};
            absoluteLayout.Children.Add(collectionView,new Rectangle(0,0,1,1),AbsoluteLayoutFlags.All);
            absoluteLayout.Children.Add(contentView,new Rectangle(0,0,1,1),AbsoluteLayoutFlags.All);
            absoluteLayout.Children.Add(dialPad,new Rectangle(1,1,100,100),AbsoluteLayoutFlags.PositionProportional);
            Content = absoluteLayout;
        }

        /// <summary>
        /// Builds one key label whose tap edits numberEntry. 清空 resets the entry to the empty
        /// string; any other text is appended, so tapping 1 then 2 turns "" into "12". The lambda
        /// reads numberEntry at tap time, not when the label is built.
        /// </summary>
        private Label GetLabel(string text)
        {
            Label label =new Label(){Text = text,HorizontalTextAlignment = TextAlignment.Center,VerticalTextAlignment = TextAlignment.Center,HorizontalOptions = LayoutOptions.FillAndExpand,VerticalOptions = LayoutOptions.FillAndExpand,FontAttributes = FontAttributes.Bold,FontSize = 16.8,Padding = new Thickness(0,10,0,10)};
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    if (text == "清空")
                    {
                        numberEntry.Text = "";
                    }
                    else
                    {
                        numberEntry.Text = numberEntry.Text + text;
                    }
                })
            };
            label.GestureRecognizers.Add(tapGestureRecognizer);
            return label;
        }
        
        
    }

}

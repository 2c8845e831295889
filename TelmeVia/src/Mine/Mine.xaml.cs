/*
 * Builds the "我的" profile tab in code: a header with the circular avatar, nickname and company
 * name, and a menu list whose rows push other pages or run a version check. Tapping the avatar
 * focuses a hidden picker. Its selection handler takes or picks a photo after asking for the
 * needed permission, uploads the bytes through ApiService.UpdateAvatar and writes the returned
 * path back into the saved profile. Each return path in that handler resets the picker to -1 so
 * the same option can fire again. A "Person" message from PersonalDataPage refreshes the two
 * header labels, and on Android each appearance fetches the latest version to toggle the "new"
 * mark on the update row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TelmeVia.CustomControl;
using TelmeVia.Effects;
using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.Services;
using TelmeVia.Utilities;
using TelmeVia.Utilities.Enum;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia.Mine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Mine : BaseContentPage
    {
        DateTime? lastClickTime;

        /// <summary>
        /// Avatar view. The picker handler switches its Source to the local photo file as soon as a
        /// photo is chosen.
        /// </summary>
        FFImageLoading.Forms.CachedImage cachedImage;
        /// <summary>
        /// Nickname and company labels are fields so the "Person" message callback can update them
        /// after construction.
        /// </summary>
        Label userLabel;
        Label companyLabel;
        /// <summary>
        /// Kept as a field because OnAppearing reads its ItemsSource back as IList&lt;ListItem&gt;
        /// to flag the update row.
        /// </summary>
        CollectionView collectionView;
        public Mine()
        {
            BackgroundColor = Color.FromHex(ColorEnum.TabChildBackColor);

            Title = "我的";

            StackLayout stackLayout = new StackLayout();

            // One star-width column and three auto rows holding, from top to bottom, the avatar,
            // the nickname and the company name.
            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },

                BackgroundColor = Color.FromHex("#0099FF")
            };

            // RetryCount 0 and CacheType None mean each load goes straight to the source, with no
            // cache and no retry. An empty AvatarPath and a failed load both show the bundled
            // person icon. CircleTransformation crops the image to a circle with a white border of
            // size 3.
            cachedImage = new FFImageLoading.Forms.CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100,
                HeightRequest = 100,
                RetryCount = 0,
                CacheType = FFImageLoading.Cache.CacheType.None,
                LoadingDelay = 0,
                FadeAnimationEnabled = false,
                BitmapOptimizations = false,
                Transformations = new System.Collections.Generic.List<FFImageLoading.Work.ITransformation> { new FFImageLoading.Transformations.CircleTransformation { BorderHexColor = "#FFFFFF", BorderSize = 3 } },
                ErrorPlaceholder = "baseline_person_white_48dp.png",
                Source = string.IsNullOrEmpty(PersonalData.AvatarPath)? "baseline_person_white_48dp.png":PersonalData.AvatarPath,
                BackgroundColor = Color.FromHex("#0099FF"),
                
            };
            


            // This picker is never shown as a control: it is invisible and 1 by 1. It only serves
            // as the two-option chooser opened when the avatar is tapped. Where it sits in the
            // layout depends on the platform, as set at the end of the constructor.
            Picker picker = new Picker
            {
                Title = "",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 1,
                WidthRequest = 1,
                Margin = 0,
                IsVisible = false,

            };
            picker.Effects.Add(new NoUnderlineEffect());
            AiForms.Effects.Border.SetOn(picker, true);
            AiForms.Effects.Border.SetRadius(picker, 0);
            // The handler compares the chosen text against these exact strings. An item with any
            // other text would match neither branch and end with a null file and a reset.
            var items = new System.Collections.Generic.List<string>
            {
                 "拍照","从相册选择"
            };
            foreach (var item in items)
            {
                picker.Items.Add(item);
            }
            picker.SelectedIndexChanged += async (sender, args) =>
            {
                Picker selectedPicker = (Picker)sender;
                // A -1 index comes from the resets in this handler, not from the user, so it must
                // end here before anything else runs.
                if (selectedPicker.SelectedIndex == -1)
                {
                    return;
                }

                // The network is checked before any camera or gallery work. Without a connection
                // the user gets a toast at once and nothing is captured.
                if (!CommonHelper.CheckHasNetwork())
                {
                    CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                    selectedPicker.SelectedIndex = -1;
                    return;
                }



                // This reads through the captured picker rather than sender. Both refer to the
                // same Picker.
                string chooseItem = picker.Items[picker.SelectedIndex];

                // Awaited before the availability flags are read on the next line.
                await CrossMedia.Current.Initialize();

                // Only the camera option depends on these flags. Choosing the album still goes
                // ahead on a device with no camera.
                if (chooseItem == "拍照" && (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported))
                {
                    await DisplayAlert("提示", ":( 相机不支持.", "确定");
                    selectedPicker.SelectedIndex = -1;
                    return;
                }
                MediaFile file = null;

                if (chooseItem == "拍照")
                {

                    // Camera permission is requested on every camera choice. The result is a
                    // dictionary keyed by permission, and any status other than Granted ends here
                    // with a platform-specific toast.
                    var status = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });
                    if (status[Permission.Camera] != PermissionStatus.Granted)
                    {
                        if (Device.RuntimePlatform == "Android")
                        {
                            CommonHelper.ShortToast("请先授予相机的权限");
                        }
                        else if (Device.RuntimePlatform == "iOS")
                        {
                            CommonHelper.ShortToast("请在iPhone的\"设置-销售加\"中允许访问相机");
                        }

                        selectedPicker.SelectedIndex = -1;
                        return;
                    }

                    // Medium size at quality 70, requested under a Sample directory with the name
                    // AvatarPhoto.jpg.
                    file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium,
                        CompressionQuality = 70,
                        Directory = "Sample",
                        Name = "AvatarPhoto.jpg",
                    });

                }
                else if (chooseItem == "从相册选择")
                {
                    // Before the gallery opens, iOS asks for Photos and Android asks for Storage.
                    // Any other platform skips the permission step. Only these denial paths also
                    // unfocus the picker.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        var status = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Photos });
                        if (status[Permission.Photos] != PermissionStatus.Granted)
                        {
                            CommonHelper.ShortToast("请在iPhone的\"设置-销售加\"中允许访问相册");

                            selectedPicker.SelectedIndex = -1;
                            picker.Unfocus();

                            return;
                        }
                    }
                    else if (Device.RuntimePlatform == "Android")
                    {
                        var status = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                        if (status[Permission.Storage] != PermissionStatus.Granted)
                        {
                            CommonHelper.ShortToast("请先授予访问存储的权限");

                            selectedPicker.SelectedIndex = -1;
                            picker.Unfocus();
                            return;
                        }
                    }

                    // Uses the same size and quality settings as the camera path, so both sources
                    // produce comparable uploads.
                    file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium,
                        CompressionQuality = 70,
                    });

                }

                // A null file means no photo came back, for example when the user backed out of
                // the camera or gallery, or when neither option text matched.
                if (file == null)
                {
                    selectedPicker.SelectedIndex = -1;
                    return;
                }


                // The preview switches to the local file before the upload starts.
                cachedImage.Source = file.Path;
                byte[] bytes;
                // The whole photo is copied into memory because UpdateAvatar takes a byte array.
                using (var stream = file.GetStream())
                using (var buffer = new System.IO.MemoryStream())
                {
                    stream.CopyTo(buffer);
                    bytes = buffer.ToArray();
                }

                // The returned Data is taken as the new avatar path. It is written into the saved
                // profile, which may have changed since this page was built, then serialised into
                // settings and into Application.Current.Properties, so every reader of those
                // copies sees the new path. A failed upload, or an empty answer, leaves the saved
                // path as it was.
                BaseResponseModel<string> result;
                try
                {
                    // The upload name is the last path segment. For example, a path ending in
                    // Sample/AvatarPhoto.jpg sends "AvatarPhoto.jpg". The current PersonalData and
                    // Token are sent with it.
                    result = await ApiService.UpdateAvatar(PersonalData, bytes, System.IO.Path.GetFileName(file.Path), Token);
                    if (!result.IsSuccess)
                    {
                        CommonHelper.ShortToast(result.Message);
                        selectedPicker.SelectedIndex = -1;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    selectedPicker.SelectedIndex = -1;
                    // The index is cleared before HandleException is awaited, so it is already
                    // reset while the error is handled.
                    await CommonHelper.HandleException(ex);
                    return;
                }

                PersonalData = JsonConvert.DeserializeObject<PersonalData>(SettingsHelper.PersonalData);
                PersonalData.AvatarPath = result.Data;
                SettingsHelper.PersonalData = JsonConvert.SerializeObject(PersonalData);
                // Properties receives the PersonalData object itself, while settings hold its JSON
                // string.
                Application.Current.Properties["personData"] = PersonalData;

                // Also reset on success, so choosing the same option again raises
                // SelectedIndexChanged again.
                selectedPicker.SelectedIndex = -1;
            };

            var tap = new TapGestureRecognizer();
            // Focusing the hidden picker is how its two options are brought up. The avatar is the
            // only place in this page that calls Focus on it.
            tap.Tapped += (s, e) =>
            {
                picker.Focus();

            };

            cachedImage.GestureRecognizers.Add(tap);

            // Runs when PersonalDataPage sends "Person" with a PersonalData argument, using this
            // page as the subscriber. The work hops to a pool thread and then back to the main
            // thread through BeginInvokeOnMainThread, where the label text is set.
            MessagingCenter.Subscribe<PersonalDataPage, PersonalData>(this, "Person", async (sender, arg) =>
            {
                await Task.Run(() =>
                {

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        userLabel.Text = arg.NickName;
                        companyLabel.Text = arg.CompanyName;
                    });
                });
            });



            grid.Children.Add(new StackLayout
            {
                Children = { cachedImage }

            }, 0, 0);

            userLabel = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            companyLabel = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            // The labels start from the profile held when the page is built. In this page, later
            // changes reach them only through the "Person" message.
            userLabel.Text = PersonalData.NickName;
            companyLabel.Text = PersonalData.CompanyName;

            grid.Children.Add(new StackLayout
            {
                Children = { userLabel }

            }, 0, 1);

            grid.Children.Add(new StackLayout
            {
                Children = { companyLabel }

            }, 0, 2);

            // SelectionMode is set again to None further down, so rows are never selected. Taps
            // are handled by each row's own gesture recognizer instead.
            collectionView = new CollectionView { SelectionMode = SelectionMode.Single };

            var list = new System.Collections.Generic.List<ListItem>
            {
                new ListItem {Title = "个人资料",IsNewVisible=false,FontImageSource=new FontImageSource{Size=ViewSizeEnum.SubMenuIconSize,FontFamily= Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",Glyph= IconfontEnum.Mine,Color=Color.FromHex("#F4BE55")} },
                new ListItem {Title = "账号设置",IsNewVisible=false,FontImageSource=new FontImageSource{Size=ViewSizeEnum.SubMenuIconSize,FontFamily= Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",Glyph=IconfontEnum.setting,Color=Color.FromHex("#7FE4A4")} },
                new ListItem {Title = "通话设置",IsNewVisible=false,FontImageSource=new FontImageSource{Size=ViewSizeEnum.SubMenuIconSize,FontFamily= Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",Glyph=IconfontEnum.CallSetting,Color=Color.FromHex("#F09366")} },
                new ListItem {Title = "在线客服",IsNewVisible=false,FontImageSource=new FontImageSource{Size=ViewSizeEnum.SubMenuIconSize,FontFamily= Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",Glyph=IconfontEnum.OnlineSupportStaff,Color=Color.FromHex("#CC5657")} },
                new ListItem {Title = "关于我们",IsNewVisible=false,FontImageSource=new FontImageSource{Size=ViewSizeEnum.SubMenuIconSize,FontFamily= Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",Glyph=IconfontEnum.About,Color=Color.FromHex("#60CBEA")} }

            };
            // On Android the update row goes just before the last entry. With five items it is
            // inserted at index 4, giving the order …在线客服, 版本更新, 关于我们. Only Android therefore has
            // a "版本更新" row for OnAppearing to find.
            if (Device.RuntimePlatform == "Android")
            {
                list.Insert(list.Count - 1, new ListItem { Title = "版本更新", IsNewVisible = false, FontImageSource = new FontImageSource { Size = ViewSizeEnum.SubMenuIconSize, FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont", Glyph = IconfontEnum.UpdateVersion, Color = Color.FromHex("#FF7742") } });
            }

            // This List<ListItem> instance is the one OnAppearing later casts back and edits.
            collectionView.ItemsSource = list;
            collectionView.SelectionMode = SelectionMode.None;
            collectionView.ItemTemplate = new DataTemplate(() =>
            {



                // Each row has three star columns in the ratio 2:7:1 and two rows: a star row for
                // content and an auto row for the separator. The height is a tenth of
                // screenHeight, so a value of 800 gives 80.
                var itemGrid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }

                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    HeightRequest = screenHeight / 10,
                    RowSpacing = 0,



                };

                var image = new Image { HeightRequest = 50 };
                image.SetBinding(Image.SourceProperty, "FontImageSource");

                var lblTitle = new Label { HeightRequest = 50, VerticalTextAlignment = TextAlignment.Center };
                lblTitle.SetBinding(Label.TextProperty, "Title");

                var lblNew = new Label { FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont", Text = IconfontEnum.New, FontSize = 50, VerticalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex("#FF4C03"), HorizontalOptions = LayoutOptions.EndAndExpand };
                // The red "new" glyph shows only while the item's IsNewVisible is true.
                // OnAppearing sets it on the update row.
                lblNew.SetBinding(Label.IsVisibleProperty, "IsNewVisible");

                var lblArrow = new Label
                {
                    FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                    Text = IconfontEnum.Forward,
                    TextColor = Color.FromHex("#A4A4A4"),
                    FontSize = ViewSizeEnum.SubMenuforwardSize,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 0, 10, 0),
                };

                // The arguments are left, right, top and bottom, with right and bottom exclusive.
                // The icon takes column 0 across both rows, the title stack takes column 1 of row
                // 0, the separator spans columns 1 and 2 of row 1, and the arrow takes column 2 of
                // row 0.
                itemGrid.Children.Add(image, 0, 1, 0, 2);

                itemGrid.Children.Add(new StackLayout
                {
                    Children = { lblTitle, lblNew },
                    Orientation = StackOrientation.Horizontal
                }, 1, 2, 0, 1);

                itemGrid.Children.Add(new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = Color.FromHex(ColorEnum.SeparatorColor),

                }, 1, 3, 1, 2);


                itemGrid.Children.Add(lblArrow, 2, 3, 0, 1);

                var itemTap = new TapGestureRecognizer();

                itemTap.Tapped += async (sender, async) =>
                {

                    // sender is the row's Grid, whose BindingContext is the ListItem it was built
                    // for. The dispatch below goes by Title text, so these strings must stay
                    // identical to those in the list.
                    var item = ((Grid)sender).BindingContext as ListItem;

                    if (item.Title == "个人资料")
                    {
                        // A page is pushed only if the stack is empty or its top page is not
                        // already of that type. Repeated taps therefore do not stack duplicate
                        // pages.
                        if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(PersonalDataPage))
                        {
                            await Navigation.PushAsync(new PersonalDataPage());
                        }

                    }
                    else if (item.Title == "账号设置")
                    {
                        if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(AccountSettingPage))
                        {
                            await Navigation.PushAsync(new AccountSettingPage());
                        }
                    }
                    else if (item.Title == "通话设置")
                    {
                        if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(CallSettingPage))
                        {
                            await Navigation.PushAsync(new CallSettingPage());
                        }
                    }
                    else if (item.Title == "在线客服")
                    {
                        // Online support and About check the network before pushing. The three
                        // settings pages do not.
                        if (!CommonHelper.CheckHasNetwork())
                        {
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                        if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(OnlineSupportStaffPage))
                        {
                            await Navigation.PushAsync(new OnlineSupportStaffPage());
                        }
                    }
                    else if (item.Title == "关于我们")
                    {
                        if (!CommonHelper.CheckHasNetwork())
                        {
                            CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                            return;
                        }
                        if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(AboutPage))
                        {
                            await Navigation.PushAsync(new AboutPage());
                        }
                    }
                    else if (item.Title == "版本更新" && Device.RuntimePlatform == "Android")
                    {

                        string latestVersion = null;


                        // Only a thrown exception or a missing connection stops the flow here.
                        // Otherwise latestVersion holds whatever GetLatestVersion returned.
                        try
                        {
                            if (CommonHelper.CheckHasNetwork())
                            {
                                latestVersion = await ApiService.GetLatestVersion();
                            }
                            else {
                                CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                                return;
                            }
                            
                        }
                        catch (Exception ex)
                        {

                            await CommonHelper.HandleException(ex);
                            return;

                        }

#pragma warning disable CS0618 // 类型或成员已过时
                        string _AppVersion = AppInfo.VersionString;
#pragma warning restore CS0618 // 类型或成员已过时

                        // This is plain string inequality, not an ordering. "1.2.0" against
                        // "1.2.0" shows the up-to-date toast, while "1.3.0" or even "1.1.0"
                        // against "1.2.0" both prompt for an update.
                        if (latestVersion != _AppVersion)
                        {
                            var delete = await DisplayAlert("提示", "存在新版本是否更新?", "确定", "取消");

                            // delete is true only when the confirm button was pressed.
                            if (delete)
                            {
                                if (Device.RuntimePlatform == "Android")
                                {
                                    // The download URL is SettingsHelper.UpdateAppUrl with
                                    // "APK/SalePlus.apk" appended directly, so UpdateAppUrl must
                                    // end with a separator.
                                    DependencyService.Get<IUpdateAppService>().UpdateApp(SettingsHelper.UpdateAppUrl + "APK/SalePlus.apk");
                                }
                                else
                                {
                                    DependencyService.Get<IUpdateAppService>().UpdateApp("http://www.pgyer.com/example");
                                }
                            }



                        }
                        else
                        {
                            // Shown when the fetched version string equals the installed one.
                            DependencyService.Get<IToastService>().ShortToast($"此版本为最新版本，无需更新");

                        }
                    }


                };

                itemGrid.GestureRecognizers.Add(itemTap);
                return itemGrid;
            });

            if (Device.RuntimePlatform == "iOS")
            {
                collectionView.Header = grid;
                collectionView.Footer = new StackLayout
                {
                    Children = { picker }
                };
            }
            else
            {
                collectionView.Header = new StackLayout
                {
                    Children = { grid, picker }
                };
            }

            stackLayout.Spacing = 0;
            stackLayout.Children.Add(collectionView);

            Content = stackLayout;

            InitializeComponent();
        }

        /// <summary>
        /// Runs on every appearance. On Android it makes a network request each time to refresh the
        /// update row's "new" mark.
        /// </summary>
        protected override async void OnAppearing()
        {

            if (Device.RuntimePlatform == "Android")
            {
                try
                {
                    // Without a network, a toast is shown and the mark keeps its previous value.
                    if (!CommonHelper.CheckHasNetwork())
                    {
                        CommonHelper.ShortToast("当前网络不可用，请稍后再试");
                        return;
                    }

                    // The same comparison as the update row's tap handler: the mark is shown
                    // whenever the two strings differ.
                    string latestVersion = await ApiService.GetLatestVersion();
#pragma warning disable CS0618 // 类型或成员已过时
                    string _AppVersion = AppInfo.VersionString;
#pragma warning restore CS0618 // 类型或成员已过时

                    // FirstOrDefault finds the row inserted for Android in the constructor. Any
                    // exception in this block is swallowed, leaving the mark unchanged and showing
                    // no message.
                    if (latestVersion != _AppVersion)
                    {
                        (((collectionView.ItemsSource as IList<ListItem>).Where(x => x.Title == "版本更新")).FirstOrDefault()).IsNewVisible = true;
                    }
                    else
                    {
                        (((collectionView.ItemsSource as IList<ListItem>).Where(x => x.Title == "版本更新")).FirstOrDefault()).IsNewVisible = false;
                    }
                }
                catch (Exception)
                {

                }

            }
            
            // On Android this line is reached only after the awaited check, and not at all when
            // the network test returns early.
            base.OnAppearing();
        }

        /// <summary>
        /// Each call issues a GET through a new HttpClient and reports true only for status 200.
        /// Every other status, and any exception such as a malformed URL or a failed connection,
        /// yields false.
        /// </summary>
        private async Task<bool> RemoteFileExists(string url)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                { 
                var response = await httpClient.GetAsync(url);
                return response.StatusCode == HttpStatusCode.OK;
                }

            }
            catch (Exception)
            {

                return false;
            }

        }

    }


}

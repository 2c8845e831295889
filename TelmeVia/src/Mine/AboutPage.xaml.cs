/*
 * Builds an about screen entirely in code. It is a three-column, seven-row grid holding a logo, a
 * service-line prompt, a tappable number, the app version and a tappable agreement link. Tap
 * handlers are attached after the grid is built by reaching into the grid's children by index, so
 * the order in which the children are added matters. Tapping the number places a call through the
 * platform IPhoneCallService, with a confirmation and runtime phone permission step on Android
 * only. Tapping the link pushes ServicePage, and tapping the inherited back view pops this page.
 */
using System;
using System.Linq;
using TelmeVia.CustomControl;
using TelmeVia.Helpers;
using TelmeVia.Services;
using Acr.UserDialogs;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia.Mine
{
    //AboutPage has been derived from CustomContentPage.
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutPage : CustomContentPage
    {
		/// <summary>
		/// The base constructor receives the page title; backView is used on the very next line, so
		/// the base constructor must already have created it.
		/// </summary>
		public AboutPage() : base("关于我们"){
			backView.GestureRecognizers.Add(new TapGestureRecognizer {
                Command = new Command(async () => {
                    // Popping only when this page is on top keeps a second quick tap from also
                    // popping the page underneath; an empty stack returns early too.
                    if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(AboutPage)) return;
                    await Navigation.PopAsync();
                })
            }); 
            // Star sizes are relative: the rows sum to 1.05, so the logo row gets 0.5/1.05, about
            // 48% of the height, and the two outer columns at 10% each leave the content in the
            // middle 80%. Rows 3 and 6 hold nothing and act as spacing.
            Content = new Grid
            {
                ColumnDefinitions =
                        {
                            new ColumnDefinition { Width= new GridLength(0.1,GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(0.1,  GridUnitType.Star) }
                        },
                RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                        },
                Children = {
                            {
                                new Image {
                                    // Each child is added as (view, column, row), and all of them
                                    // sit in column 1. The add order fixes the indices 0 to 4 that
                                    // the handler code below relies on: image 0, prompt 1, number
                                    // 2, version 3, link row 4.
                                    Source = ImageSource.FromFile("logintop.png"),
                                    Aspect = Aspect.AspectFit,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.FillAndExpand
                                }, 1, 0
                            },
                            {
                                new Label {
                                    HorizontalOptions = LayoutOptions.Center,
                                    TextColor=Color.FromHex("#999999"),
                                    Text="有任何疑问，请拨打服务电话",
                                    FontSize = 20,
                                }, 1, 1
                            },
                            {
                                new Label {
                                    // This label's text is both what is shown and what is dialled,
                                    // so changing it changes the call target.
                                    HorizontalOptions = LayoutOptions.Center,
                                    TextColor=Color.Orange,
                                    Text="4001234567",
                                    FontSize = 20,
                                },1, 2
                            },
                            {
                                new Label {
                                    // AppInfo.VersionString comes from Xamarin.Essentials and
                                    // reads the installed app's version at runtime.
                                    Text="销售加  Version "+ AppInfo.VersionString,
                                    HorizontalOptions = LayoutOptions.Center,
                                    FontSize = 14,
                                },1,4
                            },
                            {
                                new StackLayout
                                {
                                    Orientation= StackOrientation.Horizontal,
                                    HorizontalOptions=LayoutOptions.Center,
                                    Children=
                                    {
                                        new Label {
                                            // This label is the StackLayout's first child, which
                                            // the tap handler below reaches as Children[0] of grid
                                            // child 4.
                                            Text="服务协议 & 隐私政策",
                                            HorizontalOptions=LayoutOptions.CenterAndExpand,
                                            VerticalOptions=LayoutOptions.Center,
                                            TextColor=Color.FromHex("#3385FF")
                                        },
                                    }
                                } ,1,5
                            }
                        }
            };
            // Index 2 is the number label because it was the third child added. Inserting or
            // reordering children before it would make this lookup pick a different view, and if
            // that view is not a Label the as-cast yields null.
            var phoneLable = ((Grid)Content).Children[2] as Label;
            phoneLable.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // Only Android goes through confirmation and runtime permission; every other
                    // platform dials straight away in the else branch.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        ConfirmConfig confirmConfig = new ConfirmConfig
                        {
                            Message = $"确定要拨打:{phoneLable.Text}吗?",
                            OkText = "确定",
                            CancelText = "取消"
                        };
                        // ConfirmAsync returns true only when the OK button is tapped; cancelling
                        // ends the handler without a call.
                        if (await UserDialogs.Instance.ConfirmAsync(confirmConfig))
                        {
                            // The status is checked first so the system prompt appears only when
                            // the permission is not already granted. RequestPermissionsAsync
                            // returns a dictionary keyed by permission, from which the phone entry
                            // is read.
                            PermissionStatus result = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);
                            if (!result.Equals(PermissionStatus.Granted))
                            {
                                result = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Phone))[Permission.Phone];
                            }
                            // There are three outcomes. Granted places the call, any status other
                            // than Granted or Unknown shows a toast asking for the permission, and
                            // Unknown does nothing.
                            if (result.Equals(PermissionStatus.Granted))
                            {

                                // DependencyService.Get resolves the implementation of
                                // IPhoneCallService registered for the running platform.
                                DependencyService.Get<IPhoneCallService>().MakeQuickCall(phoneLable.Text);
                            }
                            else if (!result.Equals(PermissionStatus.Unknown))
                            {
                                CommonHelper.ShortToast("请先授予拨打电话的权限");
                                return;
                            }
                        }
                    }
                    else
                    {
                        DependencyService.Get<IPhoneCallService>().MakeQuickCall(phoneLable.Text);
                    }
                })
            });
            ((StackLayout)((Grid)Content).Children[4]).Children[0].GestureRecognizers.Add(new TapGestureRecognizer {
                Command=new Command(async()=>{
                // Pushing only when ServicePage is not already on top stops repeated taps from
                // stacking several copies of it.
                if (Navigation.NavigationStack.Count == 0 || Navigation.NavigationStack.Last().GetType() != typeof(ServicePage)) await  Navigation.PushAsync(new ServicePage());
                })
            });
            // InitializeComponent loads the page's compiled XAML and runs last, after the
            // code-built content and its handlers are in place.
            InitializeComponent ();
		}
}

}

/*
 * Builds a two-choice call setting screen in code. The saved SettingsHelper.CallSetting value ("1"
 * or "2") preselects one of two rows. Tapping a row's icon marks only that row as chosen, and the
 * footer button writes the chosen row back as "1" or "2" and leaves the page. The tap handler and
 * the save handler share the captured itemViewModel local, so after a tap replaces it with a JSON
 * copy, the save handler reads that copy.
 */
using TelmeVia.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using TelmeVia.Helpers;
using Acr.UserDialogs;

using TelmeVia.Converter;

using TelmeVia.Services;
using TelmeVia.Model;
using TelmeVia.CustomControl;
using Newtonsoft.Json;
using TelmeVia.Effects;
using TelmeVia.Utilities.Enum;

using AiForms.Effects;

namespace TelmeVia.Mine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallSettingPage : CustomContentPage
    {
        public CallSettingPage() : base("通话设置")
        {
            #region 顶部返回按钮

            TapGestureRecognizer customerTapGesture = new TapGestureRecognizer();
            customerTapGesture.Tapped += async (sender, async) =>
            {
                if (Navigation.NavigationStack.Count > 0)
                {
                    Page page = Navigation.NavigationStack.Last();
                    // Pops only when the top page is a CallSettingPage, so a tap arriving after
                    // another page was pushed leaves the stack as it is.
                    if (page.GetType() == typeof(CallSettingPage))
                    {
                        await Navigation.PopAsync();
                
                    }
                }
            };

            //绑定事件
            backView.GestureRecognizers.Add(customerTapGesture);

            #endregion

            // Any stored value other than "1" or "2", including an empty one, leaves both rows
            // untoggled, and the page then opens with nothing chosen.
            string readSetting = SettingsHelper.CallSetting;
            CollectionView collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,

            };

            ObservableCollection<ListItem> items = new ObservableCollection<ListItem> {
                new ListItem
                {
                    Title="企业电话",
                    IsToggled=readSetting=="1"?true:false

                },
                  new ListItem
                {
                    Title="个人电话",
                    IsToggled=readSetting=="2"?true:false
                }
            };

            ListItemViewModel itemViewModel = new ListItemViewModel(items);

            collectionView.ItemsSource = itemViewModel.Entries;

            collectionView.ItemTemplate = new DataTemplate(() =>
            {
                StackLayout stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(8, 16, 8, 16) };

                Label titleLabel = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
                titleLabel.SetBinding(Label.TextProperty, "Title");

                Label iconFirstLabel = new Label
                {
                    FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 20,
                };
                // The icon text comes from IsToggled through CheckedConverter, and the trigger
                // below turns the icon blue only while IsToggled is true.
                iconFirstLabel.SetBinding(Label.TextProperty, new Binding("IsToggled", BindingMode.TwoWay, new CheckedConverter(), null));
                    DataTrigger checkedTextTrigger = new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("IsToggled"),
                        Value = true,
                    };
                    checkedTextTrigger.Setters.Add(new Setter
                    {
                        Property = Label.TextColorProperty,
                        Value = Color.FromHex("#108EE9"),
                    });
                    iconFirstLabel.Triggers.Add(checkedTextTrigger);

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (object sender, EventArgs args) =>
                {
                    // The tapped label's BindingContext is the row's ListItem, which the
                    // CollectionView assigns from ItemsSource.
                    ListItem currentItem = (ListItem)((Label)sender).BindingContext;
                    itemViewModel.Entries.ForEach(x =>
                    {
                        // Rows are matched by Title, so titles must stay distinct; for example,
                        // tapping the second row sets the first to false and the second to true.
                        if (x.Title == currentItem.Title)
                        {
                            x.IsToggled = true;
                        }
                        else
                        {
                            x.IsToggled = false;
                        }
                    }
                   );
                    //深度拷贝
                    itemViewModel = JsonConvert.DeserializeObject<ListItemViewModel>(JsonConvert.SerializeObject(itemViewModel));
                    // The serialize and deserialize round trip above yields a new
                    // ListItemViewModel with new ListItem objects. Assigning its Entries as
                    // ItemsSource makes the CollectionView rebuild the rows from the updated
                    // values. Because itemViewModel is a captured local, the save handler below
                    // reads this new copy.
                    collectionView.ItemsSource = itemViewModel.Entries;

                    }; 

                iconFirstLabel.GestureRecognizers.Add(tapGestureRecognizer);

                stackLayout.Children.Add(titleLabel);
                stackLayout.Children.Add(iconFirstLabel);

                return new StackLayout
                {
                    Children = {
                        stackLayout,
                        new BoxView { HeightRequest= 1,HorizontalOptions=LayoutOptions.FillAndExpand,Color=Color.FromHex(ColorEnum.SeparatorColor)}
                    },
                    Spacing = 0
                };
            });

            #region 在数据应用后添加按钮
            Button loginButton = new Button
            {
                Text = "确认保存",
                BackgroundColor = Color.FromHex("#0099FF"),
                HeightRequest = 40,
                TextColor = Color.White,
                Margin = new Thickness(8, 20, 8, 0)
            };

            Border.SetOn(loginButton, true);
            Border.SetRadius(loginButton, 5);
            loginButton.Clicked += async (object sender, EventArgs args) =>
            {
                // The last toggled row wins. With no row toggled, the stored setting is left
                // unchanged, and the success toast still shows.
                itemViewModel.Entries.ForEach(x =>
                {
                    if (x.IsToggled && x.Title == "企业电话")
                    {
                        SettingsHelper.CallSetting = "1";
                    }
                    else if (x.IsToggled && x.Title == "个人电话")
                    {
                        SettingsHelper.CallSetting = "2";
                    }
                });

                CommonHelper.ShortToast("保存成功");

                if (Navigation.NavigationStack.Count > 0)
                {
                    Page page = Navigation.NavigationStack.Last();
                    if (page.GetType() == typeof(CallSettingPage))
                    {
                        await Navigation.PopAsync();
            
                    }
                }
            };

            // The button sits in the footer, so it scrolls with the list and appears after the two
            // rows.
            collectionView.Footer = new StackLayout
            {
                Children = { loginButton },
                Spacing = 0
            };
            #endregion
            this.Content = collectionView;

            InitializeComponent();
        }
    }
}

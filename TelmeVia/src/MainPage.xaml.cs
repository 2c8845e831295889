/*
 * Builds the app's main screen as a bottom tab bar with three pages, each with a title and a
 * font-glyph icon. The same bar title logic runs twice: once directly in the constructor for the
 * first tab, and again from the CurrentPageChanged handler whenever the user switches tabs.
 * SetBarTitle rebuilds a fresh centered title view each time from the selected page's Title, with
 * one title swapped for a longer label.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using TelmeVia.SpeedDial;
using TelmeVia.Mine;
using TelmeVia.Statistics;
using TelmeVia.Utilities.Enum;

namespace TelmeVia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : Xamarin.Forms.TabbedPage
    {
        public MainPage()
        {
            #region 设置标签栏位于底部
            // On Android the tab strip is moved from its default top position to the bottom of the
            // screen.
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
            #endregion

            #region 设置title栏
            // The handler is attached only after the tabs are added, so the first tab's title is
            // set directly here; the text must match the first tab's Title.
            SetBarTitle(this, "联系");
            #endregion
            var nav_contact = new TelmeVia.SpeedDial.SpeedDial
            {
                Title = "联系",
                IconImageSource = new FontImageSource
                {
                    Size = ViewSizeEnum.MenuIconSize,
                    FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                    Glyph = IconfontEnum.Phone
                }
            };

            var nav_phonetraffic = new TelmeVia.Statistics.Statistics
            {
                Title = "统计",
                IconImageSource = new FontImageSource
                {
                    Size = ViewSizeEnum.MenuIconSize,
                    FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                    Glyph = IconfontEnum.Statistics
                }
            };

            var nav_mine = new TelmeVia.Mine.Mine
            {
                Title = "我的",
                IconImageSource = new FontImageSource
                {
                    Size = ViewSizeEnum.MenuIconSize,
                    FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                    Glyph = IconfontEnum.Mine
                }
            };


            // Tabs appear in the order they are added, so the contact page is the first and
            // initially selected tab.
            Children.Add(nav_contact);
            Children.Add(nav_phonetraffic);
            Children.Add(nav_mine);


            // From here on, every tab switch rebuilds the bar title from the new CurrentPage.
            CurrentPageChanged += CurrentPageHasChanged;

            InitializeComponent();
        }
        //判断当前page
        protected void CurrentPageHasChanged(object sender, EventArgs e)
        {           
            // CurrentPage.Title is one of the three titles set in the constructor, e.g. "统计",
            // which SetBarTitle turns into "通话统计".
            SetBarTitle(this, CurrentPage.Title);            
        }
        //根据当前page设置标题
        private void SetBarTitle(Xamarin.Forms.TabbedPage page, string title)
        {
            // The empty start and end labels expand to fill the free space on each side, which
            // keeps titleLabel centered in the horizontal row.
            Label label_left = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Label titleLabel = new Label
            {
                Text = title,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = ViewSizeEnum.BarTitleFontSize,
                TextColor = Color.White
            };
            Label label_right = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // Only the statistics tab gets a display title that differs from its tab label; the
            // other titles are shown as given.
            if (title == "统计")
            {
                titleLabel.Text = "通话统计";
            }
            // Replaces any earlier title view on this page; an enclosing NavigationPage displays
            // it in place of the plain title text.
            NavigationPage.SetTitleView(page, new StackLayout
            {
                Children = { label_left, titleLabel, label_right },
                Orientation = StackOrientation.Horizontal
            });
        }
    }
}

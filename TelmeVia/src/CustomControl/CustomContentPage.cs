/*
 * Builds a custom navigation title bar and installs it as the page's title view in place of the
 * default back button. The bar is a one-row, three-column grid: an icon-font back glyph, the
 * centred title, and an optional right-hand label. Subclasses reach these views through the
 * protected fields and can attach taps with Tap.
 */
using System;
using Xamarin.Forms;
using TelmeVia.Utilities.Enum;

namespace TelmeVia.CustomControl
{
    public class CustomContentPage : BaseContentPage
    {
        protected Label extraView, titlelabel;
		protected View backView;

        public CustomContentPage(string title, Label view = null)
        {
            Title = title;
            extraView = view;
            // Android addresses the icon font by file name plus family name, while other platforms
            // use the family name alone.
            backView = new Label
            {
				FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
				Text = IconfontEnum.Back,
				FontSize = 25,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.White,
				Padding = new Thickness(10,0,0,0),
            };
            titlelabel = new Label
            {
                Text = Title,
				FontSize = ViewSizeEnum.BarTitleFontSize,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // The column weights 0.2:0.6:0.2 give the title 60% of the width, e.g. 72, 216 and 72
            // on a 360-wide bar.
            var layout = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    }
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{ Width = new GridLength (0.2, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength (0.6, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength (0.2, GridUnitType.Star) },
                }
            };
            layout.Children.Add(backView, 0, 0);
            layout.Children.Add(titlelabel, 1, 0);

            // When no extra view is given, the third column stays empty, so the title stays
            // centred.
            if (extraView != null)
            {
                extraView.Padding = new Thickness(0, 0, 10, 0);
                // An icon-font label gets size 25, like the back glyph, and a text label gets 15.
                // A null FontFamily counts as text.
                if (extraView.FontFamily != null && extraView.FontFamily.Contains("iconfont"))
                {
                    extraView.FontSize = 25;
                }
                else 
                {
                    extraView.FontSize = 15;
                }
                extraView.TextColor = Color.White;
                
                layout.Children.Add(extraView, 2, 0);
            }
            NavigationPage.SetTitleView(this, layout);
            // The default back button is hidden so that only backView shows at the left of the
            // bar.
            NavigationPage.SetHasBackButton(this, false);
        }

        /// <summary>
        /// A tap recogniser that calls the handler, for the title bar's back and right-hand views.
        /// </summary>
        protected static TapGestureRecognizer Tap(EventHandler handler)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += handler;
            return tap;
        }

        /// <summary>
        /// This only calls the base method, so the connectivity toast still runs.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}

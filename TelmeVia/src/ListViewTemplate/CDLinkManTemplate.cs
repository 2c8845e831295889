/*
 * Builds a list cell that shows five bound fields of a LinkMan item as stacked rows separated by
 * one-unit lines. The constructor asks GenerateGrid for one three-column row per field, then
 * places those rows at even grid indices and BoxView separators at odd indices. The second
 * argument of each GenerateGrid call is both the binding path of the value label and the key the
 * tap handler uses to choose a number, so the two must stay in step. Only rows built with the
 * third argument true get a tappable dial icon.
 */
using System;
using Xamarin.Forms;
using TelmeVia.Model;
using TelmeVia.Services;
using TelmeVia.Utilities.Enum;
using Xamarin;
namespace TelmeVia.ListViewTemplate
{
    public class CDLinkManTemplate : ViewCell
    {
        public CDLinkManTemplate()
        {
            // Only the Mobile and PhoneNumber rows pass true, matching the two paths the tap
            // handler recognises; true for any other path would give an icon whose tap always ends
            // in the empty-number toast.
            Grid name = GenerateGrid("姓名","Name",false);
            Grid mobile = GenerateGrid("手机", "Mobile",true);
            Grid wx = GenerateGrid("微信", "WxNumber",false);
            Grid phone = GenerateGrid("电话", "PhoneNumber",true);
            Grid email = GenerateGrid("邮箱", "Email",false);
      
            // Star rows hold the five fields and Auto rows the separators: with HeightRequest 200
            // and RowSpacing 0, the four separators take 1 each, leaving 196 over 10 star units,
            // so each field row gets about 39.2.
            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                },
                RowSpacing = 0
            };

            grid.Children.Add(name, 0, 0);
            grid.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex(ColorEnum.SeparatorColor)
            }, 0, 1);
            grid.Children.Add(mobile, 0, 2);
            grid.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex(ColorEnum.SeparatorColor)
            }, 0, 3);
            grid.Children.Add(wx, 0, 4);
            grid.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex(ColorEnum.SeparatorColor)
            }, 0, 5);
            grid.Children.Add(phone, 0, 6);
            grid.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.FromHex(ColorEnum.SeparatorColor)
            }, 0, 7);
            grid.Children.Add(email, 0, 8);


            // The padding is horizontal only, so it takes nothing from the 200 shared by the rows;
            // the bottom margin leaves a 5-unit gap before the next cell.
            grid.HeightRequest = 200;
            grid.Padding = new Thickness(10, 0, 10, 0);
            grid.Margin = new Thickness(0, 0, 0, 5);
            grid.BackgroundColor = Color.White;

            View = grid;
        }

        /// <summary>
        /// Returns one row of three equal columns: the fixed caption in column 0, a label bound to
        /// the path in value in column 1, and the dial icon in column 2 only when isNeedPhone is
        /// true; otherwise column 2 stays empty, so values still line up across rows.
        /// </summary>
        private Grid GenerateGrid(string key, string value,bool isNeedPhone)
        {
            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                },
            };

            Label keyLabel = new Label { Text = key, VerticalOptions = LayoutOptions.CenterAndExpand, };
            Label valuelabel = new Label { VerticalOptions = LayoutOptions.CenterAndExpand, };
            valuelabel.SetBinding(Label.TextProperty, value);

            // Android finds the custom icon font by asset file name plus family, other platforms
            // by family name alone.
            Label icon = new Label
            {
                FontSize = 30,
                FontFamily = Device.RuntimePlatform == "Android" ? "iconfont.ttf#iconfont" : "iconfont",
                Text = IconfontEnum.Dial,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 20, 0),
            };

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (sender, args) => {
                // BindingContext is the cell's, so the item must be a LinkMan: another type makes
                // the cast throw, and a null context makes the property read below throw.
                LinkMan currentItem = (LinkMan)BindingContext;

                string currentNumber = string.Empty;
                if (value == "Mobile")
                {
                    currentNumber = currentItem.Mobile;
                }else if (value == "PhoneNumber")
                {
                    currentNumber = currentItem.PhoneNumber;
                }

                // Covers both an unset number and a path other than Mobile or PhoneNumber; the
                // toast replaces the alert and the handler stops.
                if (string.IsNullOrEmpty(currentNumber))
                {
                    DependencyService.Get<IToastService>().ShortToast("未配置号码，无法拨打");
                    return;
                }

                await Application.Current.MainPage.DisplayAlert("提示", $"正在拨打{currentNumber}，请稍等", "确定");
            };
            icon.GestureRecognizers.Add(tapGestureRecognizer);

            grid.Children.Add(keyLabel, 0, 0);
            grid.Children.Add(valuelabel, 1, 0);
            if (isNeedPhone)
            {
                grid.Children.Add(icon, 2, 0);
            }

            return grid;
        }
    }
}

/*
 * Builds a list cell for a CustomerData item: company name, SimperName and customer name stacked
 * on the left, with a dial icon on the right spanning all three rows. Tapping the icon picks one
 * number from the item and shows an alert naming it; no call is placed by this code.
 */
using TelmeVia.Model;
using System;
using TelmeVia.Services;
using TelmeVia.Utilities.Enum;
using Xamarin;
using Xamarin.Forms;

namespace TelmeVia.ListViewTemplate
{
    public class CustomerListTemplate : ViewCell
    {
        public CustomerListTemplate()
        {
            Label customerNameLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
            };
            customerNameLabel.SetBinding(Label.TextProperty, "CustomerCompanyName");
            Label peopleLabel = new Label
            {
                FontSize = 15,
            };
            peopleLabel.SetBinding(Label.TextProperty, "SimperName");
            Label customerLabel = new Label
            {
                FontSize = 10,
            };
            customerLabel.SetBinding(Label.TextProperty, "CustomerName");
            // Android loads the icon font from the asset file plus family name, other platforms by
            // family name alone.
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
                // The cell's BindingContext must be a CustomerData, or the cast throws.
                CustomerData currentItem = (CustomerData)BindingContext;
                string currentNmuber = string.Empty;
                // CustomerPhone wins over CustomerTel; if both are null or empty, the alert still
                // appears, with no number in its text.
                if (!string.IsNullOrEmpty(currentItem.CustomerPhone))
                {
                    currentNmuber = currentItem.CustomerPhone;
                }
                else if (!string.IsNullOrEmpty(currentItem.CustomerTel))
                {
                    currentNmuber = currentItem.CustomerTel;
                }

                await Application.Current.MainPage.DisplayAlert("提示", $"正在拨打{currentNmuber}，请稍等", "确定");
            };
            icon.GestureRecognizers.Add(tapGestureRecognizer);


            // Column 0 sizes to the widest label and the star column 1 takes the rest, where the
            // EndAndExpand icon sits at the right edge less its 20-unit margin.
            var dataTemplate = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                },
                Margin = new Thickness(10, 0, 0, 0)
            };

            dataTemplate.Children.Add(customerNameLabel, 0, 0);
            dataTemplate.Children.Add(peopleLabel, 0, 1);
            dataTemplate.Children.Add(customerLabel, 0, 2);
            // Arguments are left, right, top, bottom: column 1 only, rows 0 through 2, so the icon
            // centres against the whole three-line block.
            dataTemplate.Children.Add(icon, 1, 2, 0, 3);

            View = dataTemplate;
        }
    }
}

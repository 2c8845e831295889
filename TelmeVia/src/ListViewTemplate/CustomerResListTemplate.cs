/*
 * Builds a list cell for a CustomerResourceData item, showing CompanyName, ContractName and
 * CustomerAddress stacked on the left with a dial icon on the right across all three rows. A tap
 * on the icon chooses ContractPhoneA, or ContractPhoneB when A is empty, and only reports the
 * choice in an alert.
 */
using TelmeVia.Model;
using System;
using TelmeVia.Services;
using TelmeVia.Utilities.Enum;
using Xamarin;
using Xamarin.Forms;

namespace TelmeVia.ListViewTemplate
{
    public class CustomerResListTemplate : ViewCell
    {
        public CustomerResListTemplate()
        {
            Label customerNameLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
            };
            customerNameLabel.SetBinding(Label.TextProperty, "CompanyName");
            Label peopleLabel = new Label
            {
                FontSize = 15,
            };
            peopleLabel.SetBinding(Label.TextProperty, "ContractName");
            Label customerLabel = new Label
            {
                FontSize = 10,
            };
            customerLabel.SetBinding(Label.TextProperty, "CustomerAddress");
            // On Android the icon font is named by asset file plus family; other platforms use the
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
                // The item bound to this cell must be a CustomerResourceData; any other type makes
                // this cast throw.
                CustomerResourceData currentItem = (CustomerResourceData)BindingContext;
                string currentNmuber = string.Empty;
                // When both numbers are null or empty, currentNmuber stays empty and the alert is
                // still shown with no number in it.
                if (!string.IsNullOrEmpty(currentItem.ContractPhoneA))
                {
                    currentNmuber = currentItem.ContractPhoneA;
                }
                else if (!string.IsNullOrEmpty(currentItem.ContractPhoneB))
                {
                    currentNmuber = currentItem.ContractPhoneB;
                }

                await Application.Current.MainPage.DisplayAlert("提示", $"正在拨打{currentNmuber}，请稍等", "确定");
            };
            icon.GestureRecognizers.Add(tapGestureRecognizer);


            // The left margin of 10 indents the text; column 0 is as wide as its widest label, and
            // column 1 stretches over the remaining width for the icon.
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
            // Spans column 1 from row 0 up to row 3 exclusive, so the icon is centred over all
            // three text rows.
            dataTemplate.Children.Add(icon, 1, 2, 0, 3);

            View = dataTemplate;
        }
    }
}

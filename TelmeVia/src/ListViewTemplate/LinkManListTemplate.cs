/*
 * Builds a list cell for a LinkMan item: Name, SexName and CustomerName stacked on the left and a
 * dial icon on the right covering all three rows. Tapping the icon picks Mobile, or PhoneNumber
 * when Mobile is empty, and shows the chosen number in an alert.
 */
using TelmeVia.Model;
using System;
using TelmeVia.Services;
using TelmeVia.Utilities.Enum;
using Xamarin;
using Xamarin.Forms;

namespace TelmeVia.ListViewTemplate
{
    public class LinkManListTemplate : ViewCell
    {
        public LinkManListTemplate()
        {
            Label customerNameLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
            };
            customerNameLabel.SetBinding(Label.TextProperty, "Name");
            Label peopleLabel = new Label
            {
                FontSize = 15,
            };
            peopleLabel.SetBinding(Label.TextProperty, "SexName");
            Label customerLabel = new Label
            {
                FontSize = 10,
            };
            customerLabel.SetBinding(Label.TextProperty, "CustomerName");
            // Android needs the font file name before the family name to find the icon font; other
            // platforms take the family name alone.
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
                // A BindingContext that is not a LinkMan makes this cast throw.
                LinkMan currentItem = (LinkMan)BindingContext;
                string currentNmuber = string.Empty;
                // Unlike the detail cell, which shows a toast, an empty Mobile and PhoneNumber
                // here still lead to the alert, whose text then holds no number.
                if (!string.IsNullOrEmpty(currentItem.Mobile))
                {
                    currentNmuber = currentItem.Mobile;
                }
                else if (!string.IsNullOrEmpty(currentItem.PhoneNumber))
                {
                    currentNmuber = currentItem.PhoneNumber;
                }

                await Application.Current.MainPage.DisplayAlert("提示", $"正在拨打{currentNmuber}，请稍等", "确定");
            };
            icon.GestureRecognizers.Add(tapGestureRecognizer);


            // Only the left side has a margin; the Auto column fits the widest of the three
            // labels, and the star column fills the rest for the icon.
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
            // The icon takes column 1 and spans rows 0 to 2, keeping it vertically centred beside
            // the three labels.
            dataTemplate.Children.Add(icon, 1, 2, 0, 3);

            View = dataTemplate;
        }
    }
}

/*
 * Builds a list cell that only shows four bound text fields: nickname, subject name and subject
 * description stacked in the left column, and creation time at the top right. Binding is by
 * property name, so the bound item must expose NickName, CreateTime, SubjectName and
 * SubjectDescriptName for the labels to fill.
 */
using Xamarin.Forms;
using TelmeVia.Helpers;
using TelmeVia.Model;
using TelmeVia.Services;
using Xamarin;

namespace TelmeVia.ListViewTemplate
{
    public class CDTrackTemplate : ViewCell
    {

        public CDTrackTemplate()
        {
            Label nickNameLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold
            };
            nickNameLabel.SetBinding(Label.TextProperty, "NickName");
            Label timeLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.End,
            };
            timeLabel.SetBinding(Label.TextProperty, "CreateTime");

            Label messageLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
            };
            messageLabel.SetBinding(Label.TextProperty, "SubjectName");

            Label descriptionLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
            };
            descriptionLabel.SetBinding(Label.TextProperty, "SubjectDescriptName");

            // The Auto column sizes to the widest of the three left labels; the star column takes
            // what remains, and the End-aligned time label sits flush right in it on the first
            // row.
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
                Padding = new Thickness(10,0, 10,0),
                Margin = new Thickness(0,0,0,5),
            };

            dataTemplate.Children.Add(nickNameLabel, 0, 0);
            dataTemplate.Children.Add(messageLabel, 0, 1);
            dataTemplate.Children.Add(descriptionLabel, 0, 2);
            dataTemplate.Children.Add(timeLabel, 1, 0);
            dataTemplate.BackgroundColor = Color.White;
            // Disabling the grid keeps its content from taking input, so the row displays data
            // only.
            dataTemplate.IsEnabled = false;

            View = dataTemplate;

        }
    }
}

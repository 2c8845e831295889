/*
 * Builds a list cell in code whose two labels read Name and Phone from each bound item, with the
 * number smaller and grey.
 */
using Xamarin.Forms;

namespace TelmeVia.ListViewTemplate
{
    /// <summary>
    /// One phone contact: the name above the number.
    /// </summary>
    public class PhoneBookTemplate : ViewCell
    {
        public PhoneBookTemplate()
        {
            var nameLabel = new Label { FontSize = 16 };
            // The bindings use property names, so an item without Name or Phone leaves that label
            // empty.
            nameLabel.SetBinding(Label.TextProperty, "Name");
            var phoneLabel = new Label { FontSize = 14, TextColor = Color.FromHex("#999999") };
            phoneLabel.SetBinding(Label.TextProperty, "Phone");
            View = new StackLayout { Padding = new Thickness(10, 5), Children = { nameLabel, phoneLabel } };
        }
    }
}

/*
 * Builds a searchable contact list page in code: a search bar, a gray separator line and a list
 * view bound to a view model built from the passed contacts. The search handler filters the
 * original collection into a new collection and rebinds the list to it. Tapping the back view pops
 * the page only when it is on top of the navigation stack. Item selection is cleared at once, so
 * rows act as taps without staying highlighted.
 */
using System.Linq;
using TelmeVia.Effects;
using TelmeVia.ListViewTemplate;
using TelmeVia.Model;
using TelmeVia.ViewModel;
using TelmeVia.Utilities.Enum;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia.SpeedDial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MobilePhoneBook : CustomControl.CustomContentPage
    {
        public MobilePhoneBook(System.Collections.ObjectModel.ObservableCollection<PhoneBook> phoneBooks) : base("手机通讯录")
        {
            //返回键使用
            var backTapGestureRecognizer = new TapGestureRecognizer();
            backTapGestureRecognizer.Tapped += async (object sender, System.EventArgs e) =>
            {
                // Pops only when a MobilePhoneBook is the last page in the stack; an empty stack
                // or another page on top leaves navigation untouched.
                if (Navigation.NavigationStack.Count != 0 && Navigation.NavigationStack.Last().GetType() == typeof(MobilePhoneBook))
                {
                    await Navigation.PopAsync();
                }
            };
            backView.GestureRecognizers.Add(backTapGestureRecognizer);
            var phoneBookViewModel = new PhoneBookViewModel(phoneBooks);

            ListView listView = new ListView()
            {
                ItemsSource = phoneBookViewModel.Entries,
                ItemTemplate = new DataTemplate(typeof(PhoneBookTemplate)),
                Margin = new Thickness(5, 0, 5, 0)
            };

            listView.ItemSelected += (sender, e) =>
            {
                // Setting SelectedItem to null below raises ItemSelected again with a null item,
                // and this return ends that second call.
                if (e.SelectedItem == null)
                {
                    return;
                }

                ((ListView)sender).SelectedItem = null;
            };
            // Lets PhoneBookTemplate rows size to their content instead of sharing one fixed row
            // height.
            listView.HasUnevenRows = true;

            //添加搜索框
            SearchBar searchBar = new SearchBar
            {
                Placeholder = "搜索",
                PlaceholderColor = Color.FromHex("#737373"),
                TextColor = Color.FromHex("#737373"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(SearchBar)),
                FontAttributes = FontAttributes.Italic,
                HeightRequest = 35
            };
            searchBar.TextChanged += (sender, args) =>
            {
                // Each keystroke rebuilds the list from the full phoneBooks, so deleting
                // characters widens the results again. Empty text matches every contact with a
                // non-null phone or name, and a cleared bar (null text) counts as empty. A contact
                // whose phone and name are both null never matches.
                var key = searchBar.Text ?? string.Empty;
                phoneBookViewModel.Entries =
                    new System.Collections.ObjectModel.ObservableCollection<PhoneBook>
                    (phoneBooks.Where(x => (x.Phone != null && x.Phone.Contains(key)) || (x.Name != null && x.Name.Contains(key))));
                // The list view still holds the previous collection object, so it must be pointed
                // at the new Entries collection before the filtered results appear.
                listView.ItemsSource = phoneBookViewModel.Entries;
            };
            searchBar.Effects.Add(new NoUnderlineEffect());

            Content = new StackLayout
            {
                Children = {

                    searchBar,
                    new BoxView
                        {
                            //灰线
                            HeightRequest = ViewSizeEnum.SearchDataSepHeightRequest,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Color = Color.FromHex("#D8D8DA")
                        },
                    listView
                }
            };
            InitializeComponent();
        }
    }
}

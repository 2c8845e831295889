// Stand-in for the Xam.Plugin.TabView package (not served by any registry here): the members the app
// calls. It really switches: a header row built from ItemSource, the selected tab's content below it;
// tapping a header selects that tab, and SelectedTabIndex and PositionChanged are kept in step.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Xam.Plugin.TabView
{
    public class PositionChangedEventArgs : EventArgs
    {
        public int NewPosition { get; set; }
        public int OldPosition { get; set; }
    }

    public class TabItem : BindableObject
    {
        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(TabItem));

        public TabItem(string headerText, View content)
        {
            HeaderText = headerText;
            Content = content;
        }

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(TabItem));

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }

    public class TabViewControl : ContentView
    {
        readonly Grid headers = new Grid { ColumnSpacing = 0 };
        readonly ContentView body = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
        ObservableCollection<TabItem> itemSource;
        int selectedTabIndex = -1;

        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        public TabViewControl()
        {
            Content = new StackLayout { Spacing = 0, Children = { headers, body } };
            ItemSource = new ObservableCollection<TabItem>();
        }

        public ObservableCollection<TabItem> ItemSource
        {
            get => itemSource;
            set
            {
                if (itemSource != null)
                {
                    itemSource.CollectionChanged -= OnItemsChanged;
                    foreach (var item in itemSource)
                    {
                        item.PropertyChanged -= OnItemChanged;
                    }
                }
                itemSource = value;
                itemSource.CollectionChanged += OnItemsChanged;
                OnItemsChanged(this, null);
            }
        }

        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                if (value == selectedTabIndex || value < 0 || value >= itemSource.Count)
                {
                    return;
                }
                var old = selectedTabIndex;
                selectedTabIndex = value;
                ShowSelected();
                PositionChanged?.Invoke(this, new PositionChangedEventArgs { NewPosition = value, OldPosition = old });
            }
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            headers.Children.Clear();
            headers.ColumnDefinitions.Clear();
            for (var i = 0; i < itemSource.Count; i++)
            {
                var index = i;
                itemSource[i].PropertyChanged -= OnItemChanged;
                itemSource[i].PropertyChanged += OnItemChanged;
                var header = new Label { HorizontalTextAlignment = TextAlignment.Center, Padding = new Thickness(0, 10), BindingContext = itemSource[i] };
                header.SetBinding(Label.TextProperty, nameof(TabItem.HeaderText));
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, args) => SelectedTabIndex = index;
                header.GestureRecognizers.Add(tap);
                headers.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headers.Children.Add(header, i, 0);
            }
            selectedTabIndex = itemSource.Count == 0 ? -1 : Math.Max(0, Math.Min(selectedTabIndex, itemSource.Count - 1));
            ShowSelected();
        }

        void OnItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TabItem.Content))
            {
                ShowSelected();
            }
        }

        void ShowSelected()
        {
            for (var i = 0; i < headers.Children.Count; i++)
            {
                ((Label)headers.Children[i]).TextColor = i == selectedTabIndex ? Color.FromHex("#0099FF") : Color.Default;
            }
            body.Content = selectedTabIndex < 0 ? null : itemSource[selectedTabIndex].Content;
        }
    }
}

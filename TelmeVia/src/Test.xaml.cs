/*
 * Lays out a page holding a table with two borderless text entries, each showing a clear button
 * while being edited. Both entries get the same two styling steps: a NoUnderlineEffect and an
 * AiForms border switched on with zero width.
 */
using AiForms.Effects;
using TelmeVia.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Test : ContentPage
    {
        public Test()
        {
            Grid grid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition{Height=new GridLength(1,GridUnitType.Star)}
                },
                ColumnDefinitions = {
                    new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)}
                }
            };
            Entry entry1 = new Entry
            {
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing
            };
            entry1.Effects.Add(new NoUnderlineEffect());
            Entry entry2 = new Entry
            {
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing
            };
            entry2.Effects.Add(new NoUnderlineEffect());
            // The border effect is switched on but given width 0, so no visible border line is
            // drawn around the entry.
            Border.SetOn(entry1, true);
            Border.SetWidth(entry1, 0);
            Border.SetOn(entry2, true);
            Border.SetWidth(entry2, 0);
            TableView tableView = new TableView
            {
                Root = new TableRoot {
                 new TableSection() {
                    // Cells render in list order, so entry2 sits above entry1 within the single
                    // section.
                    new ViewCell { View = entry2 }, new ViewCell { View = entry1 }
                }
            }
            };

            this.Content = new StackLayout
            {
                Children = { tableView }
            };
            InitializeComponent();
        }
    }
}

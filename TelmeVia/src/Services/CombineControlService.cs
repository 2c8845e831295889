/*
 * Builds Xamarin.Forms pieces for settings-style forms: labelled picker and entry rows, thin
 * divider lines and shaded section headers. GenerateForm stacks the rows a caller passes, with a
 * horizontal divider after each, inside a ScrollView, so rows from the other builders can be
 * handed to it. Every method is static, keeps no shared state and returns new views on each call.
 */
using AiForms.Effects;
using TelmeVia.Effects;
using TelmeVia.Utilities.Enum;
using Xamarin.Forms;

namespace TelmeVia.Services
{
    public static class CombineControlService
    {
        /// <summary>
        /// The caller's picker is changed in place (height, effects, border) and placed right of
        /// the label, so passing the same view twice adds its effects a second time.
        /// </summary>
        public static StackLayout GeneratePicerCell(string labelName, View picker)
        {
            var sl = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            sl.Padding = new Thickness(8, 0, 8, 0);
            var label = new Label()
            {
                Text = labelName,
                VerticalOptions = LayoutOptions.Center
            };
            picker.HeightRequest = 40;
            picker.Effects.Add(new NoUnderlineEffect());
            // The string "end" parallels the TextAlignment.End given to entries in
            // GenerateEntryCell.
            picker.Effects.Add(new TextAlignEffect()
            {
                AlignType = "end"
            });
            Border.SetOn(picker, true);
            sl.Children.Add(label);
            sl.Children.Add(picker);
            return sl;
        }
        /// <summary>
        /// TextProperty is a binding path, not the text itself; it resolves against whatever
        /// BindingContext the row inherits once placed on a page.
        /// </summary>
        public static StackLayout GenerateEntryCell(string labelName, string TextProperty,string placeholder, bool IsEnabled = true )
        {
            var sl = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                 Margin = new Thickness(8, 0, 8, 0)
            };
            var label = new Label()
            {
                Text = labelName,
                VerticalOptions = LayoutOptions.Center
            };
            // A disabled entry gets an empty placeholder, so only its bound value shows;
            // FillAndExpand lets the entry take the width the label leaves.
            var entry=new Entry()
            {
                Placeholder=IsEnabled? placeholder : "",
                FontSize=14,
                VerticalOptions=LayoutOptions.Center,
                HorizontalOptions=LayoutOptions.FillAndExpand,
                HeightRequest = ViewSizeEnum.EntryHeightRequest,
               
                HorizontalTextAlignment=TextAlignment.End,
                IsEnabled=IsEnabled
                
            };
            // Entry.Text binds two-way by default, so edits flow back to the bound property.
            entry.SetBinding(Entry.TextProperty, TextProperty);
            entry.Effects.Add(new NoUnderlineEffect());
            
            Border.SetOn(entry,true );
            sl.Children.Add(label);
            sl.Children.Add(entry);
            return sl;
        }
        /// <summary>
        /// A scrolling form of the rows given, a horizontal divider under each.
        /// </summary>
        public static ScrollView GenerateForm(params View[] rows)
        {
            // Zero spacing keeps each row flush against its one-unit divider.
            var form = new StackLayout() { Spacing = 0 };
            foreach (var row in rows)
            {
                form.Children.Add(row);
                // A divider follows every row, the last included: three rows give six children,
                // and no rows give an empty scrolling form.
                form.Children.Add(GenerateSplitor("horizontal"));
            }
            return new ScrollView() { Content = form };
        }
        public static BoxView GenerateSplitor(string orientation)
        {
            // The match is exact and case-sensitive; "Horizontal", null or any other string yields
            // a vertical divider.
            if (orientation == "horizontal")
            {
                var bv = new BoxView() {
                    HeightRequest=1,
                    VerticalOptions=LayoutOptions.Center,
                    HorizontalOptions=LayoutOptions.FillAndExpand
                };
                bv.Color = Color.FromHex("#D8D8DA");
                return bv;
            }else
            {
                var bv = new BoxView()
                {
                    WidthRequest=1,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions=LayoutOptions.FillAndExpand
                };
                bv.Color = Color.FromHex("#D8D8DA");
                return bv;
            }
        }
        /// <summary>
        /// Section header: a 30-high band in the divider gray, its label indented 8 and centred
        /// vertically.
        /// </summary>
        public static StackLayout GenerateNameSplitor(string name)
        {
            var sl = new StackLayout()
            {
                HeightRequest = 30,
                HorizontalOptions=LayoutOptions.FillAndExpand,
                Padding=new Thickness(8,0,0,0)

            };
            sl.BackgroundColor = Color.FromHex("#D8D8DA");
            sl.Spacing = 0;
            var label = new Label()
            {
                Text = name,
                VerticalOptions=LayoutOptions.FillAndExpand,
                VerticalTextAlignment=TextAlignment.Center
            };
            sl.Children.Add(label);
            return sl;
        }
    }
}

/*
 * A table cell that exposes three bindable string properties, Label, Text and PlaceHolder, which a
 * page can set or bind. Each property stores its value through the cell's bindable-property
 * system, so bindings on it are notified when it changes. Label and PlaceHolder flow one way from
 * the source, while Text flows both ways.
 */
using AiForms.Effects;
using TelmeVia.Effects;
using TelmeVia.Helpers;
using TelmeVia.Utilities.Enum;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelmeVia.CustomControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomEntryCell : ViewCell
    {
        public CustomEntryCell()
        {
            // Builds the cell's content from its compiled XAML; it runs before any property is set
            // on the new cell.
            InitializeComponent();
        }

        /// <summary>
        /// One-way by default, so a bound label updates the cell but the cell never writes it back;
        /// unset, it is null.
        /// </summary>
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(
            propertyName: nameof(Label),
            returnType: typeof(string),
            declaringType: typeof(CustomEntryCell),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay
        );

        public string Label
        {
            // The cast holds because the property is declared with a string return type; an unset
            // value gives null.
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Two-way by default, so typing in the entry writes back to the bound source.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: nameof(Text),
            returnType: typeof(string),
            declaringType: typeof(CustomEntryCell),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.TwoWay
        );

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Like Label, one-way with a null default.
        /// </summary>
        public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create(
            propertyName: nameof(PlaceHolder),
            returnType: typeof(string),
            declaringType: typeof(CustomEntryCell),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay
        );

        public string PlaceHolder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set { SetValue(PlaceHolderProperty, value); }
        }
    }
}

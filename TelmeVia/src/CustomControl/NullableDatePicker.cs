using System;
using Xamarin.Forms;

namespace TelmeVia.CustomControl
{
    /// <summary>
    /// A date picker that may hold no date. While none is chosen it shows PlaceHolder: its Format
    /// then equals PlaceHolder, which is how its users tell that no date was chosen.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(NullableDatePicker), null,
                propertyChanged: (bindable, oldValue, newValue) => ((NullableDatePicker)bindable).UpdateDate());

        public NullableDatePicker()
        {
            Format = PlaceHolder;
        }

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        public string PlaceHolder { get; set; } = "请选择日期";

        public void CleanDate()
        {
            NullableDate = null;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Choosing the date already shown raises no Date change, so closing the picker on it
            // chooses it too.
            if (propertyName == DateProperty.PropertyName
                || (propertyName == IsFocusedProperty.PropertyName && !IsFocused && NullableDate == null && Date == DateTime.Today))
            {
                NullableDate = Date;
            }
        }

        void UpdateDate()
        {
            if (NullableDate.HasValue)
            {
                Date = NullableDate.Value;
                Format = "yyyy-MM-dd";
            }
            else
            {
                Format = PlaceHolder;
            }
        }
    }
}

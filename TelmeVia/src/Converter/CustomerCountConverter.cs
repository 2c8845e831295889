using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelmeVia.Converter
{
    /// <summary>
    /// Shows a customer count in brackets beside its title, e.g. "(12)".
    /// </summary>
    public class CustomerCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "(" + (value ?? 0) + ")";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelmeVia.Converter
{
    /// <summary>
    /// Shows a rate with at most two decimals, e.g. 66.6667 as "66.67".
    /// </summary>
    public class DecimalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDecimal(value).ToString("0.##", CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelmeVia.Converter
{
    /// <summary>
    /// Shows seconds as whole minutes, counting a started minute as one, as calls are billed.
    /// </summary>
    public class Sec2MinConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Math.Ceiling(System.Convert.ToDouble(value) / 60).ToString(CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

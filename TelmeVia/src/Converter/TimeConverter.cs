using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelmeVia.Converter
{
    /// <summary>
    /// Shows a DateTime as date and time, or as the date alone when the parameter is "date"; no
    /// value shows as empty text.
    /// </summary>
    public class TimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime time))
            {
                return "";
            }
            return time.ToString((parameter as string) == "date" ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

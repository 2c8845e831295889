/*
 * Formats a length in seconds as text, adding minutes and hours only once the length reaches them.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelmeVia.Converter
{
    /// <summary>
    /// Shows a call's length in seconds as hours, minutes and seconds, e.g. 75 as "1分15秒".
    /// </summary>
    public class SecondConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 turns a null value into 0, which shows as "0秒".
            var span = TimeSpan.FromSeconds(System.Convert.ToInt32(value));
            var text = span.Seconds + "秒";
            if (span.TotalMinutes >= 1)
            {
                text = span.Minutes + "分" + text;
            }
            if (span.TotalHours >= 1)
            {
                // Hours come from TotalHours while minutes stay within 0 to 59: 3725 gives
                // "1时2分5秒", and 59 gives only "59秒".
                text = (int)span.TotalHours + "时" + text;
            }
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using TelmeVia.Model;
using Xamarin.Forms;

namespace TelmeVia.Converter
{
    /// <summary>
    /// Shows a follow-up's title with its type (the sale stage) in brackets after it.
    /// </summary>
    public class WrapConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is CustomerFollowup followup))
            {
                return "";
            }
            return string.IsNullOrEmpty(followup.FollowupTypeName) ? followup.Title : followup.Title + " [" + followup.FollowupTypeName + "]";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using TelmeVia.Utilities.Enum;
using Xamarin.Forms;

namespace TelmeVia.Converter
{
    /// <summary>
    /// Shows a switch's state as the checked or unchecked radio glyph.
    /// </summary>
    public class CheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isChecked && isChecked ? IconfontEnum.Radio_Checked : IconfontEnum.Radio;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string) == IconfontEnum.Radio_Checked;
        }
    }
}

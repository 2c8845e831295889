using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelmeVia.Converter
{
    /// <summary>
    /// Maps a numeric track status code to an icon-font glyph string for display.
    /// </summary>
    public class TrackConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value throws here; any other value is matched by its ToString text, so an int
            // 3 and the string "3" give the same glyph.
            string dataVal = value.ToString();
            switch (dataVal)
            {
                case "1":
                    return "\ue60b";
                case "2":
                    return "\ue60a";
                case "3":
                    return "\ue601";
                case "4":
                    return "\ue60e";
                case "5":
                    return "\ue70b";
                case "6":
                    return "\ue602";
                case "7":
                    return "\ue601";
                case "8":
                    return "\ue62f";
                case "9":
                    return "\ue62a";
            };
            // Codes not listed above fall back to the same glyph as "3" and "7".
            return "\ue601";
        }

        /// <summary>
        /// Returns the glyph unchanged rather than mapping it back to a status code.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

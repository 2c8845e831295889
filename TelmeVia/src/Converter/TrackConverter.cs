/*
 * Turns a numeric track-type code into an icon value from IconfontEnum for a Xamarin.Forms
 * binding. It only works one way: ConvertBack hands the value back unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using TelmeVia.Utilities.Enum;

namespace TelmeVia.Converter
{
    public class TrackConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The code is matched by its string form, so an int 3 and the string "3" both hit case
            // "3".
            string dataVal = value.ToString();
            switch (dataVal)
            {
                case "1":
                    return IconfontEnum.Track_Mission;
                case "2":
                    return IconfontEnum.Track_Contract;
                case "3":
                    return IconfontEnum.Track_Order;
                case "4":
                    return IconfontEnum.Track_Ticket;
                case "5":
                    return IconfontEnum.Track_Chance;
                case "6":
                    return IconfontEnum.Track_Solution;
                // Code "7" reuses the Track_Order icon, the same as code "3".
                case "7":
                    return IconfontEnum.Track_Order;
                case "8":
                    return IconfontEnum.Track_Compete;
                case "9":
                    return IconfontEnum.Track_Fee;
            };
            // Any code with no case, such as "10" or "", falls back to the Track_Order icon.
            return IconfontEnum.Track_Order;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // No reverse mapping exists, so the icon comes back as is.
            return value;
        }
    }
}

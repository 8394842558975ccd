/*
 * Colours a referral status. Null shows gray, the exact string "Accepted" shows green, and any
 * other value, including other casings, shows orange.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace jalvivo.Converters
{
    public class ReferFriendColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (value == null)
                return Color.Gray;

            if (value.ToString() == "Accepted")
                return Color.Green;
            else
                return Color.Orange;


        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns green whatever the input.
            return Color.Green;
        }
    }
}

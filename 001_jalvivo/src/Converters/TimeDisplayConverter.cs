/*
 * Shows a TimeSpan as hours and minutes text, such as "1 hr 5 mins" or "3 hrs". Null shows an
 * empty string, and ConvertBack always returns an empty string.
 */
using System;
using Xamarin.Forms;

namespace jalvivo.Converters
{
    public class TimeDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value!=null )
            {
                string result = "";
                TimeSpan ts = (TimeSpan) value;
                // Only the Hours component counts, so whole days are left out: 1 day 2 hours shows
                // "2 hrs".
                if (ts.Hours >= 1)
                {

                    if (ts.Hours == 1)
                        result = ts.Hours.ToString() + " hr";
                    else
                        result = ts.Hours.ToString() + " hrs";
                }

                // Zero minutes skip this block before any rounding, so a span of 45 seconds shows
                // an empty string and 2:00:50 shows "2 hrs".
                if (ts.Minutes != 0)
                {
                    if (result != "")
                        result += " ";
                    int roundedMinutes = ts.Minutes;
                    // Seconds of 30 or more round the minutes up, so 41:20 shows as "41 mins" and
                    // 39:50 as "40 mins". The minutes never carry into the hour count.
                    if (ts.Seconds > 29)
                        roundedMinutes = roundedMinutes + 1;
                    result = result + roundedMinutes.ToString() + " mins";
                }


                return result;
            }
            else
            {
                
                return "";

            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }

    }
}

using System;
using Xamarin.Forms;

namespace jalvivo.Converters
{
    public class TimeDisplayConverter : IValueConverter
    {
        /// <summary>
        /// Shows hours and minutes only, so seconds are not shown. Whole days are left out because
        /// ts.Hours is the 0 to 23 component. A span under one minute gives "".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value!=null )
            {
                string result = "";
                TimeSpan ts = (TimeSpan) value;
                if (ts.Hours >= 1)
                {

                    if (ts.Hours == 1)
                        result = ts.Hours.ToString() + " hr";
                    else
                        result = ts.Hours.ToString() + " hrs";
                }

                if (ts.Minutes != 0)
                {
                    if (result != "")
                        result += " ";
                    int roundedMinutes = ts.Minutes;
                    // Minutes of 30 or more are shown one higher, so 1:45 shows as "1 hr 46 mins"
                    // and 59 minutes shows as 60 mins. The minutes never carry into the hour
                    // count.
                    if (ts.Minutes > 29)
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

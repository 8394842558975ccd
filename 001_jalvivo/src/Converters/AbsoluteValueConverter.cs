/*
 * Shows a numeric binding value as its absolute amount in two-decimal currency format using the
 * thread's current culture, not the culture argument. Text that does not parse as a decimal throws
 * FormatException, and ConvertBack passes the value through unchanged.
 */
using System;
using Xamarin.Forms;

namespace jalvivo.Converters
{
    public class AbsoluteValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            decimal absValue = System.Math.Abs(Decimal.Parse(value.ToString()));

            return absValue.ToString("C2");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}

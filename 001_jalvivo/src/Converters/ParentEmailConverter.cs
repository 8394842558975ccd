/*
 * Picks the label for an email field from a bool: true gives the policyholder wording and false
 * the parent/guardian wording. A value that is not a boxed bool throws InvalidCastException.
 * ConvertBack returns the value unchanged.
 */
using System;
using Xamarin.Forms;

namespace jalvivo.Converters
{
    public class ParentEmailConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (((bool)value))
                return "Email of Policyholder";
            else
                return "Email of Parent/Guardian";

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

    }
}

/*
 * Scales a size by App.Density / 3 when the density is below 3 and leaves the value unchanged at
 * higher densities.
 */
using System;
using Xamarin.Forms;

namespace jalvivo.Converters
{
    public class PixelDensityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

                if (App.Density < 3)
                return (int)value * (App.Density / 3);
            else
                return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

    }
}

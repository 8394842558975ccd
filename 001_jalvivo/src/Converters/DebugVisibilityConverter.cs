/*
 * Returns true only when the app's view model reports debug mode, so debug-only views can bind
 * their visibility to it; the bound value is ignored.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace jalvivo.Converters
{
    public class DebugVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any exception while reading the flag yields false, so debug views stay hidden.
            try
            {
                if (App.AppViewModel.IsDebug)
                {
                    return true;
                }
                return false;

            }
            catch (Exception)
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}

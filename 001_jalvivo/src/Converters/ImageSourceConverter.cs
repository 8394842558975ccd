using System;
using System.Globalization;
using Xamarin.Forms;

namespace jalvivo.Converters
{
    public class ImageSourceConverter : IValueConverter

    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // An empty string shows the bundled placeholder icon. Any other value is a URL that the
            // image loads in the background; a failed download shows no image.
            if (value.ToString() == "")
                return ImageSource.FromFile("fluxiconwithbackground.jpg");
            else
            {
                return ImageSource.FromUri(new Uri(value.ToString()));
            }


        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }


    }
}

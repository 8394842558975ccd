using System;
using System.Globalization;
using System.IO;
using System.Net;
using Xamarin.Forms;

namespace jalvivo.Converters
{
    public class ImageSourceConverter : IValueConverter

    {
        /// <summary>
        /// A single WebClient is shared by every instance of this converter.
        /// </summary>
        private static WebClient Client = new WebClient();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // An empty string shows the bundled placeholder icon. Any other value is downloaded as
            // a URL synchronously on the calling thread.
            if (value == (object)"")
                return ImageSource.FromFile("fluxiconwithbackground.jpg");
            else
            {
                byte[] byteArray = Client.DownloadData(value.ToString());

                return ImageSource.FromStream(() => new MemoryStream(byteArray));
            }


        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }


    }
}

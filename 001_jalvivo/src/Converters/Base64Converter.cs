/*
 * Turns a base64 image string from a binding into an ImageSource. Null gives null, and anything up
 * to the first comma, such as a data-URI header, is dropped. ConvertBack is not supported.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using Encoding = System.Text.Encoding;

using Xamarin.Forms;

namespace jalvivo.Converters
{
    public class Base64Converter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            string stringValue = (string)value;

            if (stringValue == null)
                return null;

            string[] imageString = stringValue.Split(',');
            if (imageString.Length > 1)
                stringValue = imageString[1];               // Passed back with metadata at the beginning, need to drop that
   
            // The bytes are decoded once here. The stream factory wraps them in a new MemoryStream
            // on each call, so the image can be loaded more than once. Invalid base64 throws
            // FormatException.
            var imageBytes = System.Convert.FromBase64String(stringValue);

            return ImageSource.FromStream(() => { return new MemoryStream(imageBytes); });
           
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }

}

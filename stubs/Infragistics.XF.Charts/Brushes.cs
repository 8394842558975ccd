// Stand-in for Infragistics.XamarinForms (not served here): the chart brushes, which are only
// solid colours, and the converters that make them from colour names or hex strings.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Infragistics.XamarinForms
{
    public abstract class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        readonly Color color;

        public SolidColorBrush(Color color)
        {
            this.color = color;
        }

        public override string ToString()
        {
            return color.ToHex();
        }
    }

    [TypeConverter(typeof(BrushCollectionTypeConverter))]
    public class BrushCollection : Collection<Brush>
    {
    }

    /// <summary>
    /// Turns a colour name or hex string ("DarkGray", "#0086EF") into a SolidColorBrush.
    /// </summary>
    public class BrushTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            return new SolidColorBrush((Color)new ColorTypeConverter().ConvertFromInvariantString(value));
        }
    }

    /// <summary>
    /// Turns colours separated by spaces or commas ("Blue Pink") into a BrushCollection.
    /// </summary>
    public class BrushCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var brushes = new BrushCollection();
            var converter = new BrushTypeConverter();
            foreach (var part in StringArrayTypeConverter.Split(value))
            {
                brushes.Add((Brush)converter.ConvertFromInvariantString(part));
            }
            return brushes;
        }
    }

    /// <summary>
    /// Turns names separated by spaces or commas ("Value2") into a string array.
    /// </summary>
    public class StringArrayTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            return Split(value);
        }

        internal static string[] Split(string value)
        {
            return (value ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}

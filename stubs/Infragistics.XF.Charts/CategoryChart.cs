// Stand-in for Infragistics.XamarinForms.Controls.Charts (not served here): the category chart
// keeps its settings and items; nothing is drawn, and ToString describes the values it would plot.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;

namespace Infragistics.XamarinForms.Controls.Charts
{
    /// <summary>
    /// Only four chart types here; the library's enum has more, such as Line and Point.
    /// </summary>
    public enum ChartType
    {
        Auto,
        Area,
        SplineArea,
        Column
    }

    public enum MarkerType
    {
        /// <summary>
        /// Circle is the only marker here; the library also has others, such as Square and
        /// Triangle.
        /// </summary>
        Circle
    }

    [TypeConverter(typeof(MarkerTypeCollectionTypeConverter))]
    public class MarkerTypeCollection : Collection<MarkerType>
    {
    }

    /// <summary>
    /// Turns marker names separated by spaces or commas ("CircleMarker" or "Circle") into a
    /// MarkerTypeCollection.
    /// </summary>
    public class MarkerTypeCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var markers = new MarkerTypeCollection();
            foreach (var part in StringArrayTypeConverter.Split(value))
            {
                var name = part.EndsWith("Marker") ? part.Substring(0, part.Length - "Marker".Length) : part;
                markers.Add((MarkerType)Enum.Parse(typeof(MarkerType), name, true));
            }
            return markers;
        }
    }

    public abstract class XamDomainChart : View
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(XamDomainChart));

        public static readonly BindableProperty TitleFontSizeProperty =
            BindableProperty.Create(nameof(TitleFontSize), typeof(double), typeof(XamDomainChart));

        public static readonly BindableProperty TitleTextColorProperty =
            BindableProperty.Create(nameof(TitleTextColor), typeof(Brush), typeof(XamDomainChart));

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(XamDomainChart));

        public static readonly BindableProperty ExcludedPropertiesProperty =
            BindableProperty.Create(nameof(ExcludedProperties), typeof(string[]), typeof(XamDomainChart));

        public static readonly BindableProperty BrushesProperty =
            BindableProperty.Create(nameof(Brushes), typeof(BrushCollection), typeof(XamDomainChart),
                defaultValueCreator: b => new BrushCollection());

        public static readonly BindableProperty OutlinesProperty =
            BindableProperty.Create(nameof(Outlines), typeof(BrushCollection), typeof(XamDomainChart),
                defaultValueCreator: b => new BrushCollection());

        public static readonly BindableProperty MarkerOutlinesProperty =
            BindableProperty.Create(nameof(MarkerOutlines), typeof(BrushCollection), typeof(XamDomainChart),
                defaultValueCreator: b => new BrushCollection());

        public static readonly BindableProperty TransitionDurationProperty =
            BindableProperty.Create(nameof(TransitionDuration), typeof(int), typeof(XamDomainChart));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public double TitleFontSize
        {
            get => (double)GetValue(TitleFontSizeProperty);
            set => SetValue(TitleFontSizeProperty, value);
        }

        public Brush TitleTextColor
        {
            get => (Brush)GetValue(TitleTextColorProperty);
            set => SetValue(TitleTextColorProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string[] ExcludedProperties
        {
            get => (string[])GetValue(ExcludedPropertiesProperty);
            set => SetValue(ExcludedPropertiesProperty, value);
        }

        public BrushCollection Brushes
        {
            get => (BrushCollection)GetValue(BrushesProperty);
            set => SetValue(BrushesProperty, value);
        }

        public BrushCollection Outlines
        {
            get => (BrushCollection)GetValue(OutlinesProperty);
            set => SetValue(OutlinesProperty, value);
        }

        public BrushCollection MarkerOutlines
        {
            get => (BrushCollection)GetValue(MarkerOutlinesProperty);
            set => SetValue(MarkerOutlinesProperty, value);
        }

        public int TransitionDuration
        {
            get => (int)GetValue(TransitionDurationProperty);
            set => SetValue(TransitionDurationProperty, value);
        }

        public bool IsHorizontalZoomEnabled { get; set; }

        public bool IsVerticalZoomEnabled { get; set; }

        public bool AnimateSeriesWhenAxisRangeChanges { get; set; }

        public MarkerTypeCollection MarkerTypes { get; set; }

        public DataTemplate TooltipTemplate { get; set; }
    }

    public abstract class XamXYChart : XamDomainChart
    {
        public static readonly BindableProperty XAxisLabelProperty =
            BindableProperty.Create(nameof(XAxisLabel), typeof(object), typeof(XamXYChart));

        public static readonly BindableProperty XAxisLabelAngleProperty =
            BindableProperty.Create(nameof(XAxisLabelAngle), typeof(double), typeof(XamXYChart));

        public static readonly BindableProperty XAxisLabelTextColorProperty =
            BindableProperty.Create(nameof(XAxisLabelTextColor), typeof(Brush), typeof(XamXYChart));

        public static readonly BindableProperty YAxisLabelTextColorProperty =
            BindableProperty.Create(nameof(YAxisLabelTextColor), typeof(Brush), typeof(XamXYChart));

        /// <summary>
        /// Raised for each y value while the chart is described, so the app can set its label.
        /// </summary>
        public event EventHandler<AxisFormatLabelEventArgs> YAxisFormatLabel;

        /// <summary>
        /// The name of the item member that labels the x axis, e.g. "Name".
        /// </summary>
        public object XAxisLabel
        {
            get => GetValue(XAxisLabelProperty);
            set => SetValue(XAxisLabelProperty, value);
        }

        public double XAxisLabelAngle
        {
            get => (double)GetValue(XAxisLabelAngleProperty);
            set => SetValue(XAxisLabelAngleProperty, value);
        }

        public Brush XAxisLabelTextColor
        {
            get => (Brush)GetValue(XAxisLabelTextColorProperty);
            set => SetValue(XAxisLabelTextColorProperty, value);
        }

        public Brush YAxisLabelTextColor
        {
            get => (Brush)GetValue(YAxisLabelTextColorProperty);
            set => SetValue(YAxisLabelTextColorProperty, value);
        }

        public string XAxisTitle { get; set; }

        public double YAxisLabelFontSize { get; set; }

        public double YAxisInterval { get; set; }

        protected string FormatYLabel(double value)
        {
            var args = new AxisFormatLabelEventArgs(value, ItemValues.Number(value));
            YAxisFormatLabel?.Invoke(this, args);
            return args.Label;
        }
    }

    public class XamCategoryChart : XamXYChart
    {
        public static readonly BindableProperty XAxisIntervalProperty =
            BindableProperty.Create(nameof(XAxisInterval), typeof(double), typeof(XamCategoryChart));

        public static readonly BindableProperty IsTransitionInEnabledProperty =
            BindableProperty.Create(nameof(IsTransitionInEnabled), typeof(bool), typeof(XamCategoryChart));

        public double XAxisInterval
        {
            get => (double)GetValue(XAxisIntervalProperty);
            set => SetValue(XAxisIntervalProperty, value);
        }

        public bool IsTransitionInEnabled
        {
            get => (bool)GetValue(IsTransitionInEnabledProperty);
            set => SetValue(IsTransitionInEnabledProperty, value);
        }

        public ChartType ChartType { get; set; }

        /// <summary>
        /// The title and chart type, then one line per plotted member with each item's label and
        /// value, e.g. "  Count: 01/03=2, 02/03=0". Numeric members are plotted unless excluded;
        /// items are labelled by XAxisLabel or else by their first string member. Values go
        /// through YAxisFormatLabel.
        /// </summary>
        public override string ToString()
        {
            // The library's chart gives only its type name here, as any view does. This one
            // describes the plotted data instead, and YAxisFormatLabel is raised from here rather
            // than while axis labels are drawn.
            var text = new StringBuilder("Chart");
            if (!string.IsNullOrEmpty(Title))
            {
                text.Append(" \"").Append(Title).Append('"');
            }
            text.Append(" (").Append(ChartType).Append(')');

            var items = ItemsSource?.Cast<object>().Where(i => i != null).ToList() ?? new List<object>();
            if (items.Count == 0)
            {
                return text.Append(": no data").ToString();
            }

            var properties = items[0].GetType().GetRuntimeProperties()
                .Where(p => p.GetMethod != null && p.GetMethod.IsPublic && !p.GetMethod.IsStatic && p.GetIndexParameters().Length == 0)
                .ToList();
            var labelName = XAxisLabel as string
                ?? properties.FirstOrDefault(p => p.PropertyType == typeof(string))?.Name;
            var labels = items.Select(i => labelName == null ? i.ToString() : ItemValues.Text(ItemValues.Value(i, labelName))).ToList();
            var excluded = ExcludedProperties ?? new string[0];

            foreach (var member in properties.Where(p => ItemValues.IsNumber(p.PropertyType) && p.Name != labelName && !excluded.Contains(p.Name)))
            {
                var values = items.Select((item, index) =>
                {
                    var value = ItemValues.Value(item, member.Name);
                    return labels[index] + "=" + (value == null ? "-" : FormatYLabel(Convert.ToDouble(value)));
                });
                text.Append("\n  ").Append(member.Name).Append(": ").Append(string.Join(", ", values));
            }
            return text.ToString();
        }
    }

    public class AxisFormatLabelEventArgs : EventArgs
    {
        internal AxisFormatLabelEventArgs(object item, string label)
        {
            Item = item;
            Label = label;
        }

        /// <summary>
        /// The data item of a category axis, or the value (a double) of a numeric axis.
        /// </summary>
        public object Item { get; }

        public string Label { get; set; }
    }
}

// Stand-in for Infragistics.XamarinForms.Controls.Charts (not served here): the data chart keeps
// the axes and series the app builds; nothing is drawn, and ToString describes each series'
// values against the labels of its x axis.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Infragistics.XamarinForms.Controls.Charts
{
    public class XamDataChart : View
    {
        public IList<Axis> Axes { get; } = new ObservableCollection<Axis>();

        public IList<Series> Series { get; } = new ObservableCollection<Series>();

        public string Title { get; set; }

        public Legend Legend { get; set; }

        public Color ToolTipBackgroundColor { get; set; }

        public Color ToolTipBorderColor { get; set; }

        public double ToolTipBorderThickness { get; set; }

        /// <summary>
        /// The title, then one line per series, e.g.
        /// "  Daily Mileage (ColumnSeries): 05-Mar=12, 06-Mar=30". Tooltip layers are left out.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder("Chart");
            if (!string.IsNullOrEmpty(Title))
            {
                text.Append(" \"").Append(Title).Append('"');
            }
            var shown = Series.Where(s => !(s is ItemToolTipLayer)).ToList();
            if (shown.Count == 0)
            {
                return text.Append(": no series").ToString();
            }
            var labels = new Dictionary<CategoryXAxis, List<string>>();
            List<string> LabelsOf(CategoryXAxis axis)
            {
                if (!labels.TryGetValue(axis, out var list))
                {
                    list = labels[axis] = axis.Labels();
                }
                return list;
            }
            foreach (var series in shown)
            {
                text.Append("\n  ").Append(series.Describe(LabelsOf));
            }
            return text.ToString();
        }
    }

    public class Legend : View
    {
    }

    public abstract class Axis
    {
    }

    public class CategoryXAxis : Axis
    {
        /// <summary>
        /// Raised for each item while the chart is described, so the app can set its label.
        /// </summary>
        public event EventHandler<AxisFormatLabelEventArgs> FormatLabel;

        /// <summary>
        /// The name of the item member that labels each category, e.g. "Date".
        /// </summary>
        public string Label { get; set; }

        public double LabelAngle { get; set; }

        public IEnumerable ItemsSource { get; set; }

        /// <summary>
        /// The label of each item: its Label member, or the item itself, then FormatLabel.
        /// </summary>
        internal List<string> Labels()
        {
            var labels = new List<string>();
            if (ItemsSource == null)
            {
                return labels;
            }
            foreach (var item in ItemsSource)
            {
                var property = ItemValues.Property(item, Label);
                var args = new AxisFormatLabelEventArgs(item, property == null ? item?.ToString() : ItemValues.Text(property.GetValue(item)));
                FormatLabel?.Invoke(this, args);
                labels.Add(args.Label);
            }
            return labels;
        }
    }

    public class NumericYAxis : Axis
    {
    }

    public abstract class Series
    {
        public string Title { get; set; }

        public Brush Brush { get; set; }

        public Brush Outline { get; set; }

        public DataTemplate ToolTipTemplate { get; set; }

        public override string ToString()
        {
            return Describe(axis => axis.Labels());
        }

        /// <summary>
        /// The title and kind, e.g. "Daily Mileage (ColumnSeries)"; labelsOf gives the labels of an
        /// x axis.
        /// </summary>
        internal virtual string Describe(Func<CategoryXAxis, List<string>> labelsOf)
        {
            return (Title ?? "Untitled") + " (" + GetType().Name + ")";
        }
    }

    public abstract class CategorySeries : Series
    {
        public IEnumerable ItemsSource { get; set; }

        public string ValueMemberPath { get; set; }

        public CategoryXAxis XAxis { get; set; }

        public NumericYAxis YAxis { get; set; }

        /// <summary>
        /// The title and kind, then each item's value under the x axis label at the same place,
        /// e.g. "Daily Mileage (ColumnSeries): 05-Mar=12, 06-Mar=30".
        /// </summary>
        internal override string Describe(Func<CategoryXAxis, List<string>> labelsOf)
        {
            var labels = XAxis == null ? new List<string>() : labelsOf(XAxis);
            var values = (ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                .Select((item, index) => (index < labels.Count ? labels[index] : "#" + (index + 1))
                    + "=" + ItemValues.Text(ItemValues.Value(item, ValueMemberPath)))
                .ToList();
            return base.Describe(labelsOf) + ": " + (values.Count == 0 ? "no data" : string.Join(", ", values));
        }
    }

    public class LineSeries : CategorySeries
    {
    }

    public class ColumnSeries : CategorySeries
    {
    }

    public class StackedColumnSeries : Series
    {
        public IList<StackedFragmentSeries> Series { get; } = new ObservableCollection<StackedFragmentSeries>();
    }

    public class StackedFragmentSeries
    {
        public Brush Brush { get; set; }

        public Brush Outline { get; set; }
    }

    public class ItemToolTipLayer : Series
    {
        public Series TargetSeries { get; set; }
    }
}

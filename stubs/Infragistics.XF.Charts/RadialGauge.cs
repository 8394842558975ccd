// Stand-in for Infragistics.XamarinForms.Controls.Gauges (not served here): the radial gauge keeps
// its scale, needle value and ranges; nothing is drawn, and ToString describes them with the
// scale labels that FormatLabel gives.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Infragistics.XamarinForms.Controls.Gauges
{
    public enum RadialGaugeBackingShape
    {
        Circular,
        Fitted
    }

    public class XamRadialGauge : View
    {
        public static readonly BindableProperty BackingBrushProperty =
            BindableProperty.Create(nameof(BackingBrush), typeof(Brush), typeof(XamRadialGauge));

        public static readonly BindableProperty NeedleBrushProperty =
            BindableProperty.Create(nameof(NeedleBrush), typeof(Brush), typeof(XamRadialGauge));

        /// <summary>
        /// Raised for each scale label while the gauge is described, so the app can set its text.
        /// </summary>
        public event EventHandler<FormatRadialGaugeLabelEventArgs> FormatLabel;

        public Brush BackingBrush
        {
            get => (Brush)GetValue(BackingBrushProperty);
            set => SetValue(BackingBrushProperty, value);
        }

        public Brush NeedleBrush
        {
            get => (Brush)GetValue(NeedleBrushProperty);
            set => SetValue(NeedleBrushProperty, value);
        }

        public IList<RadialGaugeRange> Ranges { get; } = new ObservableCollection<RadialGaugeRange>();

        public double MinimumValue { get; set; }

        public double MaximumValue { get; set; }

        public double Value { get; set; }

        public int TransitionDuration { get; set; }

        public RadialGaugeBackingShape BackingShape { get; set; }

        public Brush BackingOutline { get; set; }

        public Brush NeedlePivotBrush { get; set; }

        public double LabelExtent { get; set; }

        public double BackingCornerRadius { get; set; }

        public double BackingOuterExtent { get; set; }

        public double BackingInnerExtent { get; set; }

        public double BackingOversweep { get; set; }

        public double BackingStrokeThickness { get; set; }

        /// <summary>
        /// The needle value, five scale labels from minimum to maximum (through FormatLabel) and
        /// the ranges, e.g. "Gauge: value 2500; scale 0, 2.5K, 5K, 7.5K, 10K; range 8000-10000 (#FFFFFF00)".
        /// </summary>
        public override string ToString()
        {
            // The scale labels here are always five, at the quarter points of the range, e.g.
            // minimum 0 and maximum 10000 give 0, 2500, 5000, 7500 and 10000. The Infragistics
            // gauge instead spaces its labels by its Interval setting, which this stub does not
            // have.
            var ticks = Enumerable.Range(0, 5).Select(i => MinimumValue + (MaximumValue - MinimumValue) * i / 4);
            var text = "Gauge: value " + ItemValues.Number(Value)
                + "; scale " + string.Join(", ", ticks.Select(LabelFor));
            foreach (var range in Ranges)
            {
                text += "; range " + ItemValues.Number(range.StartValue) + "-" + ItemValues.Number(range.EndValue);
                if (range.Brush != null)
                {
                    text += " (" + range.Brush + ")";
                }
            }
            return text;
        }

        string LabelFor(double value)
        {
            var args = new FormatRadialGaugeLabelEventArgs(value, ItemValues.Number(value));
            FormatLabel?.Invoke(this, args);
            return args.Label;
        }
    }

    public class RadialGaugeRange : BindableObject
    {
        public static readonly BindableProperty BrushProperty =
            BindableProperty.Create(nameof(Brush), typeof(Brush), typeof(RadialGaugeRange));

        public Brush Brush
        {
            get => (Brush)GetValue(BrushProperty);
            set => SetValue(BrushProperty, value);
        }

        public double StartValue { get; set; }

        public double EndValue { get; set; }

        public double OuterStartExtent { get; set; }

        public double OuterEndExtent { get; set; }
    }

    public class FormatRadialGaugeLabelEventArgs : EventArgs
    {
        internal FormatRadialGaugeLabelEventArgs(double value, string label)
        {
            Value = value;
            Label = label;
        }

        public double Value { get; }

        public string Label { get; set; }
    }
}

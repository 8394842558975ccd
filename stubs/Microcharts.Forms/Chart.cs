// Stand-in for Microcharts (not served here): the chart models hold their entries; nothing is
// drawn, and ToString describes what a chart would show.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    public class ChartEntry
    {
        public ChartEntry(float value)
        {
            Value = value;
        }

        public float Value { get; }

        public SKColor Color { get; set; }
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; }

        public float MaxValue { get; set; }

        public SKColor BackgroundColor { get; set; }
    }

    public class RadialGaugeChart : Chart
    {
        /// <summary>
        /// Each entry as value and colour, e.g. "Radial gauge: 45 (#ff0086ef) of 100".
        /// </summary>
        public override string ToString()
        {
            var entries = (Entries ?? Enumerable.Empty<ChartEntry>())
                .Select(e => e.Value.ToString("0.##", CultureInfo.CurrentCulture) + " (" + e.Color + ")");
            return "Radial gauge: " + string.Join(", ", entries)
                + " of " + MaxValue.ToString("0.##", CultureInfo.CurrentCulture);
        }
    }
}

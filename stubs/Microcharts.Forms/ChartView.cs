// Stand-in for Microcharts.Forms (not served here): a plain view that holds a chart and describes
// it in ToString instead of drawing it.
using Xamarin.Forms;

namespace Microcharts.Forms
{
    public class ChartView : View
    {
        Chart chart;

        public Chart Chart
        {
            get => chart;
            set
            {
                chart = value;
                OnPropertyChanged();
            }
        }

        public override string ToString()
        {
            return chart == null ? "Chart: none" : chart.ToString();
        }
    }
}

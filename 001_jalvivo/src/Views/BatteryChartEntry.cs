/*
 * Plain data holder pairing a name with a numeric battery level and its text label.
 */
namespace jalvivo.Views
{
    public class BatteryChartEntry
    {
        public string Name { get; set; }
        public double BatteryLevel { get; set; }
        public string BatteryLevelLabel { get; set; }
    }
}

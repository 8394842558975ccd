/*
 * Plain data holder pairing a name with a numeric premium value and a text label for it.
 */
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microcharts;
using Newtonsoft.Json;
using SkiaSharp;

namespace jalvivo.Views
{
    public class ScoreChartEntry
    {
        public string Name { get; set; }
        public double CurrentPremium { get; set; }
        /// <summary>
        /// Stored separately from CurrentPremium; nothing here keeps the two in step.
        /// </summary>
        public string CurrentPremiumLabel { get; set; }
    }
}

/*
 * Shows the latest mileage against its quota on a radial gauge, redrawing it whenever the view
 * model supplies a new mileage record or that record's total miles change. The page and the
 * history page it opens share one view model instance. Each appearance sets debug-panel
 * visibility, logs a page view to two analytics sinks and grows the history button back to full
 * size; leaving shrinks it again.
 */
using fluxmileage.ViewModels;
using Infragistics.XamarinForms.Controls.Gauges;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MileagePage : ContentPage
    {
        /// <summary>
        /// Created with the page and handed to the history page, so both read the same data.
        /// </summary>
        MileageViewModel vm = new MileageViewModel();

        public MileagePage()
        {
            try
            {
                InitializeComponent();
                BindingContext = vm;


                // A new LatestMileage object redraws the gauge and then gets its own handler, so
                // later TotalMiles edits on that object also redraw.
                vm.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "LatestMileage")
                    {
                        LoadChart();
                        vm.LatestMileage.PropertyChanged += (sender1, args1) =>
                        {
                            if (args1.PropertyName == "TotalMiles")
                            {
                                LoadChart();
                            }
                        };
                    }
                };
            }
            catch (Exception ex)
            {
                // Any startup failure is only reported, leaving the page without bindings or
                // handlers.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        async void btnHistoryClicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new MileageHistory(vm));
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (App.AppViewModel.IsDebug)
            {
                DebugPanel.IsVisible = true;
            }
            else
            {
                DebugPanel.IsVisible = false;
            }
            App.TrackEvent(AppConstants.Pages.mileage, "view");
            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string>
            {
                { "name", "Mileage Page" },
            });

            // Restores the button shrunk to 0.1 in OnDisappearing.
            btnHistory.ScaleTo(1);
            FaqBanner.Load();
        }

        void LoadChart()
        {
            Gauge.Value = vm.LatestMileage.TotalMiles;
            Gauge.MaximumValue = vm.LatestMileage.QuotaMiles;
            // The highlighted band covers the last fifth of the quota, e.g. quota 1000 gives 800
            // to 1000.
            GaugeRange.StartValue = vm.LatestMileage.QuotaMiles * 0.8d;
            GaugeRange.EndValue = vm.LatestMileage.QuotaMiles;

            var primaryColor = (Color)Application.Current.Resources["PrimaryColor"];

            Gauge.BackingOutline = new Infragistics.XamarinForms.SolidColorBrush(primaryColor);
            Gauge.NeedleBrush = new Infragistics.XamarinForms.SolidColorBrush(primaryColor);
            Gauge.NeedlePivotBrush = new Infragistics.XamarinForms.SolidColorBrush(primaryColor);

            // Over quota the gauge is hidden, and the debug slider's maximum keeps its previous
            // value.
            if (vm.LatestMileage.TotalMiles > vm.LatestMileage.QuotaMiles)
            {
                Gauge.IsVisible = false;
            }
            else
            {
                Gauge.IsVisible = true;
                debugSlider.Maximum = vm.LatestMileage.QuotaMiles + 500;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            btnHistory.ScaleTo(0.1);
        }

        /// <summary>
        /// Recurses above 10000, e.g. 25000 gives FormatNumber(25) plus "K", which is "25K"; 1500
        /// gives "1.5K"; 999 gives "999".
        /// </summary>
        static string FormatNumber(double num)
        {
            if (num >= 10000)
            {
                return FormatNumber(num / 1000) + "K";
            }

            if (num >= 1000)
            {
                return (num / 1000).ToString("0.#") + "K";
            }

            return num.ToString("#,0");
        }
        private void Gauge_OnFormatLabel(object sender, FormatRadialGaugeLabelEventArgs args)
        {
            Console.WriteLine(args.Label);
            // Replaces the gauge's own label text with the shortened form.
            args.Label = FormatNumber(args.Value);
        }
    }
}

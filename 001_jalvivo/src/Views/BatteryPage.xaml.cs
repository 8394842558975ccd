/*
 * A Xamarin.Forms page that shows the battery level from a BatteryViewModel as a single-entry
 * radial gauge. The gauge is rebuilt when the page appears and whenever the view model reports a
 * new nonzero BatteryLevel. A debug panel is shown only in debug mode. The history button loads
 * historical data and opens a history page that shares the same view model.
 */
using jalvivo.Services;
using jalvivo.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microcharts;
using SkiaSharp;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    public partial class BatteryPage : ContentPage
    {
        /// <summary>
        /// One view model instance is shared by this page, its debug control and the history page.
        /// </summary>
        BatteryViewModel vm = new BatteryViewModel();

        public BatteryPage()
        {
            try
            {
                InitializeComponent();
                BindingContext = vm;
                DebugControl.BindingContext = vm;
                vm.PropertyChanged += Vm_PropertyChanged;
            }
            catch (Exception exc)
            {
                // Construction errors are reported and swallowed, so the page may still open only
                // partly built.
                Crashes.TrackError(exc);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.TrackEvent(AppConstants.Pages.battery,"view");
            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string> { { "name", "Battery Page" } });
            if (App.AppViewModel.IsDebug)
            {
                DebugPanel.IsVisible = true;
            }
            else
            {
                DebugPanel.IsVisible = false;
            }
         
            // A level of zero is treated as no reading yet, so no chart is drawn.
            if (vm.BatteryLevel != 0)
            {
                   LoadChart();
            }
            FaqBanner.Load();
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName =="BatteryLevel" && vm.BatteryLevel != 0)
            {
                LoadChart();
            }
        }

        void LoadChart()
        {
            List<ChartEntry> entries = new List<ChartEntry>();
          
            try
            {
               
                // The level is converted to float through its string form, and a parse failure is
                // caught below, leaving the previous chart in place.
                entries.Add(new ChartEntry(float.Parse(vm.BatteryLevel.ToString()))
                {
                    Color = SKColor.Parse("#0086EF")
                });
                
                chartView.Chart = new RadialGaugeChart { Entries = entries, BackgroundColor = SKColors.Transparent };
                // The gauge is scaled against 100, so a level of 40 fills 40 of 100.
                chartView.Chart.MaxValue = 100;
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
            }
        }

       

        private async void BtnHistory_OnClicked(object sender, EventArgs e)
        {
            // History is loaded before navigation, so the new page gets an already populated view
            // model.
            await vm.LoadHistoricalData(false);
            await Navigation.PushAsync(new BatteryHistoryPage(vm));
            
        }
    }
}

/*
 * Charts battery levels from the view model's scores as a week, a picked month or a year, in a
 * chart bound to ScoreData. The constructor binds and styles the chart, fills the month picker and
 * loads the week view. The week, month and year buttons go through SetState, which sets
 * chartScope, reloads the chart and marks the chosen button. Picker changes reload only while
 * chartScope is 30.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using jalvivo.Models;
using jalvivo.Resources;
using jalvivo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BatteryHistoryPage : ContentPage
    {
        /// <summary>
        /// Source of Scores for the picker and the chart. It is set first in the constructor
        /// because populateMonths and LoadChart read it.
        /// </summary>
        BatteryViewModel vm;
        /// <summary>
        /// Holds the current view (7, 30 or 365), which the picker handler checks before reloading.
        /// </summary>
        int chartScope = 7;

        public BatteryHistoryPage(BatteryViewModel importedVM)
        {
            try
            {
                vm = importedVM;
                InitializeComponent();
                // Created before it is bound. LoadChart clears and refills this same instance, so
                // the binding never needs resetting.
                ScoreData = new ObservableCollection<BatteryChartEntry>();

                HistoryChart.ItemsSource = ScoreData;

                // Colors
                HistoryChart.Brushes.Clear();
                HistoryChart.Outlines.Clear();

                HistoryChart.Brushes.Add(new Infragistics.XamarinForms.SolidColorBrush(Color.FromHex("#0086EF")));
                HistoryChart.Outlines.Add(new Infragistics.XamarinForms.SolidColorBrush(Color.FromHex("#0086EF")));
                
                ChartMonths = new ObservableCollection<ChartMonth>();
                
                HistoryChart.AnimateSeriesWhenAxisRangeChanges = true;
                
                // Runs before LoadChart(7) because it needs ChartMonths, which is created just
                // above.
                populateMonths();
                LoadChart(7);
                btnWeek.BorderWidth = 1;
            }
            catch (Exception crash)
            {
                Crashes.TrackError(crash);
            }
        }
        
        void PckMonths_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Picker changes in the week or year view do nothing, so the first selection made
            // while chartScope is 7 loads nothing.
            if (chartScope == 30)
            {
                LoadChart(30);
            }
        }
        
        public ObservableCollection<ChartMonth> ChartMonths { get; set; }
        
        // Battery history data
        public ObservableCollection<BatteryChartEntry> ScoreData { get; set; }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Analytics.TrackEvent("Score History Page Viewed");
        }
        
        void populateMonths()
        {
            // The key year * 100 + month is unique per month, so March 2024 gives 202403. Months
            // are sorted newest first by their first score's date.
            var sortedMonths = vm.Scores.GroupBy(s => s.ScoreDate.Year * 100 + s.ScoreDate.Month)
                .Select(g => new {Count = g.Count(), First = g.First()})
                .OrderByDescending(s => s.First.ScoreDate)
                .ToList();
            
            foreach (var month in sortedMonths)
            {
                // Months with five or fewer scores are left out of the picker.
                if (month.Count > 5)
                {
                    ChartMonths.Add(new ChartMonth(month.First.ScoreDate.Month, month.First.ScoreDate.Year));
                }
            }
            
            pckMonths.ItemsSource = ChartMonths;
            // Selects the newest listed month. If no month qualifies, the list stays empty.
            pckMonths.SelectedIndex = 0;
        }

        async void LoadChart(int days)
        {
            try
            {
                // Clear Charts
                ScoreData.Clear();
                HistoryChart.Scale = 1;

                // Load Data
                if (vm.Scores.Count > 0)
                {
                    // Takes the most recent `days` scores, not calendar days, then sorts them back
                    // to oldest first. For example, 20 scores and days 7 give the latest 7 in time
                    // order.
                    var chartData = vm.Scores.OrderByDescending(s => s.ScoreDate).Take(days).OrderBy(s => s.ScoreDate);
                    // The month view ignores the count and uses the picked calendar month instead.
                    if (days == 30)
                    {
                        var selectedDate = pckMonths.SelectedItem as ChartMonth;
                        // From the 1st of the month at midnight up to, not including, the next
                        // month's 1st. An empty picker gives a null selectedDate, which
                        // throws here and is reported by the catch below.
                        chartData = vm.Scores.Where(s => s.ScoreDate >= selectedDate.StartDate && s.ScoreDate < selectedDate.EndDate).OrderBy(s => s.ScoreDate);
                    }
                    
                    foreach (var score in chartData)
                    {
                        // Scores with a zero CurrentPremium are skipped, so the chart can show
                        // fewer points than requested.
                        if (score.CurrentPremium != 0)
                        {
                            // Name is the date in the current culture's short date format.
                            ScoreData.Add(new BatteryChartEntry { Name = score.ScoreDate.ToString("d"), BatteryLevel = float.Parse(score.BatteryLevel.ToString()), BatteryLevelLabel = float.Parse(score.BatteryLevel.ToString()).ToString()});
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An error leaves the entries added so far in the chart.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }
        
        /// <summary>
        /// Shared handler for all three buttons, told apart by comparing sender. The selected
        /// button gets a border of 1.
        /// </summary>
        void SetState(object sender, EventArgs e)
        {
            if (sender == btnWeek)
            {
                chartScope = 7;
                LoadChart(7);
                btnWeek.BorderWidth = 1;
                btnMonth.BorderWidth = 0;
                btnYear.BorderWidth = 0;
                pckMonths.IsVisible = false;
            }
            if (sender == btnMonth)
            {
                chartScope = 30;
                LoadChart(30);
                btnWeek.BorderWidth = 0;
                btnMonth.BorderWidth = 1;
                btnYear.BorderWidth = 0;
                // The picker is shown only in the month view.
                pckMonths.IsVisible = true;
            }
            if (sender == btnYear)
            {
                chartScope = 365;
                LoadChart(365);
                btnWeek.BorderWidth = 0;
                btnMonth.BorderWidth = 0;
                btnYear.BorderWidth = 1;
                pckMonths.IsVisible = false;
            }
        }
    }
}

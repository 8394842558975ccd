/*
 * Charts the CurrentPremium of the view model's scores over one of three ranges (week, a picked
 * month, or year) and labels the value axis as currency. The constructor binds the chart to
 * ScoreData, fills the month picker from the scores, then charts the week range. SetState and the
 * picker handler then rebuild ScoreData through LoadChart. chartScope remembers the active range,
 * so picker changes only redraw in month mode. Exceptions in the constructor and LoadChart are
 * reported to App Center instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;
using jalvivo.Models;
using Infragistics.XamarinForms.Controls.Charts;

namespace jalvivo.Views
{ 
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScoreHistoryPage : ContentPage
    {
        ViewModels.ScoreViewModel vm;

        public ObservableCollection<ChartMonth> ChartMonths { get; set; }

        public ObservableCollection<ScoreChartEntry> ScoreData { get; set; }

        /// <summary>
        /// Holds 7, 30 or 365, matching the last range button pressed;
        /// pckMonths_SelectedIndexChanged reloads only when it is 30.
        /// </summary>
        int chartScope = 7;

        public ScoreHistoryPage (ViewModels.ScoreViewModel importedVM)
		{
            try
            {
                vm = importedVM;

                InitializeComponent();

                ScoreData = new ObservableCollection<ScoreChartEntry>();

                // The chart keeps this one collection for its lifetime; LoadChart clears and
                // refills it rather than replacing it, so the chart sees updates through
                // collection notifications.
                HistoryChart.ItemsSource = ScoreData;
                HistoryChart.Brushes.Clear();
                HistoryChart.Outlines.Clear();
                HistoryChart.Brushes.Add(new Infragistics.XamarinForms.SolidColorBrush(Color.FromHex("#0086EF")));
                HistoryChart.Outlines.Add(new Infragistics.XamarinForms.SolidColorBrush(Color.FromHex("#0086EF")));


                ChartMonths = new ObservableCollection<ChartMonth>();
                HistoryChart.AnimateSeriesWhenAxisRangeChanges = true;


                // populateMonths sets the picker's SelectedIndex, which may raise the selection
                // handler; chartScope is still 7 at that point, so no month reload happens.
                populateMonths();
                LoadChart(7);

                btnWeek.BorderWidth = 1;
            }

            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so returning to the page records another view.
            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string>
               {
                {"name", "Score History Page"}
                });
        }

        private void populateMonths()
        {

            // The key Year*12+Month gives each calendar month its own group; December of one year
            // and January of the next differ by one. Groups are ordered newest first by the date
            // of each group's first score.
            foreach (var scoreGroup in vm.Scores.GroupBy(s => s.ScoreDate.Year * 12 + s.ScoreDate.Month).Select(g => new { Count = g.Count(), First = g.First() }).OrderByDescending(s => s.First.ScoreDate).ToList())
            {
                //Ignore any month with 5 or fewer entries
                if (scoreGroup.Count > 5)
                {
                    ChartMonths.Add(new ChartMonth(scoreGroup.First.ScoreDate.Month, scoreGroup.First.ScoreDate.Year));
                }
            }

            pckMonths.ItemsSource = ChartMonths;
            // Index 0 is the newest month that has more than five scores.
            pckMonths.SelectedIndex = 0;

        }

        private void LoadChart(int days)
        {
            try
            {

                ScoreData.Clear();
                HistoryChart.Scale = 1;

                if (vm.Scores.Count > 0)
                {

                    IOrderedEnumerable<jalvivo.Models.Score> scoresToChart = null;

                    if (days == 365)
                    {
                        // Take counts scores, not calendar days: it keeps the newest 365 scores,
                        // then reorders them oldest first so they plot left to right. The fallback
                        // branch does the same with 7.
                        scoresToChart = vm.Scores.OrderByDescending(s => s.ScoreDate).Take(days).OrderBy(s => s.ScoreDate);
                    }
                    else if (days == 30)
                    {
                        // Month mode reads the month currently shown in the picker.
                        var selectedDate = pckMonths.SelectedItem as ChartMonth;
                        // From the 1st of the month at midnight up to, not including, the next month's 1st.
                        scoresToChart = vm.Scores.Where(s => s.ScoreDate >= selectedDate.StartDate && s.ScoreDate < selectedDate.EndDate).OrderBy(s => s.ScoreDate);
                    }
                    else
                    {
                        scoresToChart = vm.Scores.OrderByDescending(s => s.ScoreDate).Take(days).OrderBy(s => s.ScoreDate);
                    }
                    

                    foreach (var score in scoresToChart)
                    {
                        // Scores with a zero premium are skipped, so the chart can show fewer
                        // points than were selected.
                        if (score.CurrentPremium != 0)
                        {

                            // The label is the short date in the current culture; the premium is
                            // converted to float through a string round trip that also uses the
                            // current culture.
                            ScoreData.Add(new ScoreChartEntry()
                            {

                                Name = score.ScoreDate.ToString("d"),
                                CurrentPremium = float.Parse(score.CurrentPremium.ToString()),
                                CurrentPremiumLabel = float.Parse(score.CurrentPremium.ToString()).ToString()

                            });

                        }

                    }

                }
                            }

            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// One handler serves all three range buttons and tells them apart by reference. A border
        /// width of 1 marks the active button, and the month picker is visible only in month mode.
        /// </summary>
        void SetState(System.Object sender, System.EventArgs e)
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


        void pckMonths_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (chartScope == 30)
            {
                LoadChart(30);
            }
        }

        void historyCurrency(System.Object sender, Infragistics.XamarinForms.Controls.Charts.AxisFormatLabelEventArgs e)
        {
            try
            {
                // If Item is not a boxed double, the cast throws and the empty catch leaves the
                // label unchanged.
                var x = (double)e.Item;
                // Formats as currency with two decimals in the current culture.
                e.Label = x.ToString("C2");
            }

            catch(Exception){}

        }

    }
}

/*
 * Draws a chart of mileage history from the injected view model's Mileages list, using an
 * Infragistics data chart. Three buttons set chartScope to 7, 30 or 365. A radio button switches
 * between a cumulative view (quota and total) and a daily-miles view. In the 30 scope, a month
 * picker chooses which month to show. Each of these changes calls LoadChart, which rebuilds
 * MileageData from the view model and then clears and recreates the chart's axes and series.
 * Errors are sent to App Center Crashes and swallowed rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Infragistics.XamarinForms.Controls.Charts;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MileageHistory : ContentPage
    {
        /// <summary>
        /// All chart data comes from this view model's Mileages; the page never writes back to it.
        /// </summary>
        private readonly fluxmileage.ViewModels.MileageViewModel vm;
        public System.Collections.ObjectModel.ObservableCollection<ChartMonth> ChartMonths { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<MileageChartEntry> MileageData { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<MileageChartEntry> MileageDataYear { get; set; }
        /// <summary>
        /// For 7 and 365 this is a count of the newest records, not calendar days; 30 switches to
        /// month mode, where the picker's month decides the range.
        /// </summary>
        int chartScope = 7;
        /// <summary>
        /// False draws the cumulative line and column chart; true draws the daily MilesToday
        /// columns.
        /// </summary>
        bool dailyMiles = false;

        public MileageHistory(fluxmileage.ViewModels.MileageViewModel injectedVM)
        {
            try
            {
                vm = injectedVM;
                InitializeComponent();
                ChartMonths = new System.Collections.ObjectModel.ObservableCollection<ChartMonth>();
                chartScope = 7;
                // Fills the picker here, before OnAppearing first calls LoadChart, so month mode
                // can read a selected month; the picker is not refilled later.
                populateMonths();
                // The starting state matches the week button's branch in SetState.
                btnWeek.BorderWidth = 1;
                btnMonth.BorderWidth = 0;
                btnYear.BorderWidth = 0;
                pckMonths.IsVisible = false;
            }
            catch(Exception e)
            {
                // A failure here is only reported, so the page may show without its picker filled.
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Any property change on this radio button, not only IsChecked, rebuilds the chart for the
        /// current scope: checked gives the cumulative view, unchecked the daily view.
        /// </summary>
        private void RadioButton_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (((RadioButton)sender).IsChecked)
            {
                dailyMiles = false;
                LoadChart(chartScope);
            }
            else
            {
                dailyMiles = true;
                LoadChart(chartScope);            
            }           
        }


        /// <summary>
        /// Rebuilds on every appearance so the chart reflects the view model's current mileages.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadChart(chartScope);
            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string>
            {
                { "name", "Mileage History Page" },
            }
            );
        }

        protected override void OnDisappearing()
        {
            // Leaving the page drops the axes and series; OnAppearing recreates them through
            // LoadChart.
            HistoryDataChart.Axes.Clear();
            HistoryDataChart.Series.Clear();
            base.OnDisappearing();
           }



        void populateMonths()
        {
            try
            {
                // Groups by the month number joined to the year, e.g. March 2024 gives "32024",
                // and orders the groups newest first by the group's first entry, which is its
                // first record in list order and not necessarily its earliest.
                var things = vm.Mileages.GroupBy(s => s.DateTime.Month.ToString() + s.DateTime.Year.ToString()).Select(g => new { Count = g.Count(), First = g.First() }).OrderByDescending(s => s.First.DateTime);
                var list = things.ToList();
                foreach (var selected in list)
                {
                    // Only months with more than five records are offered, so a month with 5
                    // entries is skipped and one with 6 is listed.
                    if (selected.Count <= 5)
                        continue;

                    ChartMonths.Add(new ChartMonth(selected.First.DateTime.Month, selected.First.DateTime.Year));
                }

                pckMonths.ItemsSource = ChartMonths;
                // Selects the newest qualifying month; while chartScope is still 7, the
                // SelectedIndexChanged handler does not reload the chart for this.
                pckMonths.SelectedIndex = 0;
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// days is both the record count and the mode switch: 30 means month mode, 365 means year,
        /// and any other value is titled as the 7-day view.
        /// </summary>
        void LoadChart(int days)
        {
            try
            {
                // MileageData is created once and cleared on later calls, so it only ever holds
                // this call's entries.
                if (MileageData == null)
                    MileageData = new System.Collections.ObjectModel.ObservableCollection<MileageChartEntry>();
                else
                    MileageData.Clear();


                if (vm.Mileages.Count > 0)
                {
                    // Takes the newest days records and re-sorts them oldest first. With 10
                    // records and days 7, for example, the chart gets records 4 to 10 in date
                    // order.
                    var mileages = vm.Mileages.OrderByDescending(s => s.DateTime).Take(days).OrderBy(s => s.DateTime);
                    if (days == 30)
                    {
                        // Month mode ignores the count query and keeps records strictly between
                        // the month's StartDate and EndDate. With no selected month, the query
                        // throws when the loop enumerates it, and the catch reports it with
                        // MileageData left empty.
                        var selectedDate = pckMonths.SelectedItem as ChartMonth;
                        mileages = vm.Mileages.Where(s => (s.DateTime > selectedDate.StartDate && s.DateTime < selectedDate.EndDate)).OrderBy(s => s.DateTime);
                    }
                    foreach (var item in mileages)
                    {
                        // Records with zero TotalMiles are left out of every view.
                        if (item.TotalMiles != 0)
                        {
                            MileageData.Add(new MileageChartEntry()
                            {
                                Date = item.DateTime,
                                TotalMiles = item.TotalMiles,
                                QuotaUsed = item.QuotaUsed,
                                MilesToday = item.MilesToday,
                                Month = new DateTime(item.DateTime.Year, item.DateTime.Month, 1).ToString("Y"),
                                DateString = item.DateTime.ToShortDateString()
                            });
                        }
                    }
                }


                // Each call builds new axes and series, so the old ones must go first or they
                // would stack on the chart.
                HistoryDataChart.Axes.Clear();
                HistoryDataChart.Series.Clear();
                var xAxis = new CategoryXAxis();
                xAxis.Label = "Date";
                xAxis.FormatLabel += HistoryChart_XAxisFormatLabel;
                xAxis.LabelAngle = -45;
                var yAxis = new NumericYAxis();
                // The category axis and the series share one collection so that each column lines
                // up with its label; the year daily branch repoints both to MileageDataYear.
                xAxis.ItemsSource = MileageData;


                if (!dailyMiles)
                {
                    HistoryDataChart.Axes.Add(yAxis);
                    HistoryDataChart.Axes.Add(xAxis);
                    HistoryDataChart.DisableLayout = true;

                    var lineSeries = new LineSeries { ValueMemberPath = "QuotaUsed", Outline = new Infragistics.XamarinForms.SolidColorBrush(Color.Transparent), Title = "Pro-Rata Mileage" };
                    var columnSeries = new ColumnSeries { ValueMemberPath = "StackedMileageTotal", Outline = new Infragistics.XamarinForms.SolidColorBrush(Color.Transparent), Title = "Cumulative Mileage" };
                    var stackeSeries = new StackedFragmentSeries { Outline = new Infragistics.XamarinForms.SolidColorBrush(Color.Transparent) };
                    lineSeries.Brush = new Infragistics.XamarinForms.SolidColorBrush(Xamarin.Forms.Color.FromHex("#B3C9E6"));
                    columnSeries.Brush = new Infragistics.XamarinForms.SolidColorBrush(Xamarin.Forms.Color.FromHex("#0086EF"));
                    stackeSeries.Brush = new Infragistics.XamarinForms.SolidColorBrush(Xamarin.Forms.Color.FromHex("#0086EF"));

                    StackedColumnSeries stackedColumnSeries = new StackedColumnSeries();
                    columnSeries.ItemsSource = MileageData;
                    lineSeries.ItemsSource = MileageData;

                    columnSeries.XAxis = xAxis;
                    columnSeries.YAxis = yAxis;
                    lineSeries.XAxis = xAxis;
                    lineSeries.YAxis = yAxis;
                    var dataTemplate = (DataTemplate)this.Resources["toolTipTemplate"];
                    stackedColumnSeries.ToolTipTemplate = dataTemplate;
                    MileageData.LastOrDefault();
                    stackedColumnSeries.Series.Add(stackeSeries);
                    var itemToolTipLayer = new ItemToolTipLayer();
                    HistoryDataChart.Series.Add(itemToolTipLayer);
                    HistoryDataChart.Series.Add(columnSeries);
                    HistoryDataChart.Series.Add(lineSeries);

                    // The title follows days: 365 is annual, 30 is monthly, and anything else gets
                    // the 7-day title.
                    if (days == 365)
                    {
                        HistoryDataChart.Title = "Annual Cumulative Mileage";
                    }
                    else if (days == 30)
                    {
                        HistoryDataChart.Title = "Monthly Cumulative Mileage";
                    }
                    else
                    {
                        HistoryDataChart.Title = "7-Days Cumulative Mileage";
                    }

                }
                else
                {
                    var columnSeries = new ColumnSeries();
                    if (days == 365)
                    {
                        HistoryDataChart.Title = "Annual Mileage";
                        xAxis.Label = "Month";
                        columnSeries.Title = "Monthly Mileage";

                        // Sums MilesToday per month label, in the order each month first appears,
                        // which is ascending because MileageData is date-ordered. For example,
                        // entries of 12 and 8 in the same month become one entry of 20.
                        var results = from month in MileageData
                                      group month.MilesToday by month.Month into milages
                                      select new Tuple<string, double>(milages.Key, milages.Sum());

                        if (MileageDataYear == null)
                            MileageDataYear = new System.Collections.ObjectModel.ObservableCollection<MileageChartEntry>();
                        else
                            MileageDataYear.Clear();

                        foreach (var item in results)
                        {
                            MileageDataYear.Add(new MileageChartEntry() { Month = item.Item1, MilesToday = item.Item2 });
                        }

                        columnSeries.ItemsSource = MileageDataYear;
                        // Replaces the MileageData source set earlier so the categories become
                        // months rather than days.
                        xAxis.ItemsSource = MileageDataYear;

                        columnSeries.ValueMemberPath = "MilesToday";
                        columnSeries.ToolTipTemplate = (DataTemplate)this.Resources["toolTipTemplateMonth"];
                        var itemToolTipLayer = new ItemToolTipLayer();
                        // The tooltip layer is tied to this column series, so its tooltips use the
                        // month template.
                        itemToolTipLayer.TargetSeries = columnSeries;
                        HistoryDataChart.Series.Add(itemToolTipLayer);
                    }
                    else
                    {
                        columnSeries.Title = "Daily Mileage";
                        columnSeries.ItemsSource = MileageData;
                        columnSeries.ValueMemberPath = "MilesToday";
                        columnSeries.ToolTipTemplate = (DataTemplate)this.Resources["toolTipTemplate"];
                        var itemToolTipLayer = new ItemToolTipLayer();
                        itemToolTipLayer.TargetSeries = columnSeries;
                        HistoryDataChart.Series.Add(itemToolTipLayer);
                        if (days == 30)
                        {
                            HistoryDataChart.Title = "Monthly Mileage";
                        }
                        else
                        {
                            HistoryDataChart.Title = "Last 7-Days Mileage";
                        }
                    }
                    // Both daily branches share this axis, brush and outline setup, and add the
                    // column series after the tooltip layer.
                    columnSeries.XAxis = xAxis;
                    columnSeries.YAxis = yAxis;
                    columnSeries.Brush = new Infragistics.XamarinForms.SolidColorBrush(Xamarin.Forms.Color.FromHex("#0086EF"));
                    columnSeries.Outline = new Infragistics.XamarinForms.SolidColorBrush(Xamarin.Forms.Color.Transparent);
                    HistoryDataChart.Axes.Add(xAxis);
                    HistoryDataChart.Axes.Add(yAxis);
                    HistoryDataChart.Series.Add(columnSeries);
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Each button sets the scope, reloads, and marks itself with a border; the month picker is
        /// shown only for the month scope.
        /// </summary>
        private void SetState(object sender, EventArgs e)
        {
            try
            {

                if (sender == this.btnWeek)
                {
                    this.chartScope = 7;
                    LoadChart(7);
                    btnWeek.BorderWidth = 1;
                    btnMonth.BorderWidth = 0;
                    btnYear.BorderWidth = 0;
                    pckMonths.IsVisible = false;
                }

                if (sender == this.btnMonth)
                {
                    this.chartScope = 30;
                    LoadChart(30);
                    btnWeek.BorderWidth = 0;
                    btnMonth.BorderWidth = 1;
                    btnYear.BorderWidth = 0;
                    pckMonths.IsVisible = true;
                }

                if (sender == this.btnYear)
                {
                    this.chartScope = 365;
                    LoadChart(365);
                    btnWeek.BorderWidth = 0;
                    btnMonth.BorderWidth = 0;
                    btnYear.BorderWidth = 1;
                    pckMonths.IsVisible = false;
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void HistoryChart_XAxisFormatLabel(object sender, Infragistics.XamarinForms.Controls.Charts.AxisFormatLabelEventArgs e)
        {
            var data = e.Item as MileageChartEntry;
            // Year entries in daily mode carry only Month and MilesToday, so their Date is unset
            // and the month label is used; every other case shows day and month, e.g. "05-Mar".
            if (this.chartScope == 365 && dailyMiles)
            {
                e.Label = data.Month;
            }
            else
            {
                e.Label = data.Date.ToString("dd-MMM");
            }

        }

        /// <summary>
        /// Picker changes matter only in month mode; in the other scopes the new month is read at
        /// the next switch to month mode.
        /// </summary>
        private void pckMonths_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.chartScope == 30)
                LoadChart(30);
        }
    }
}

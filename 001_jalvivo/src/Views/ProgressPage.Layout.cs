/*
 * Builds the statistics page in code: an "unavailable" label and a statistics grid, shown or
 * hidden by the bound StatisticsAvailable flag through one shared visibility converter. Inside the
 * grid, a no-data message and the tile, chart and timeslot stack swap visibility on NoDataFound.
 * Every value binds by path to the page's binding context. The helper methods at the end build
 * styled spans, section titles, equal-width grids, bound tiles and category charts, and
 * FindResource supplies their styles.
 */
using System;
using Infragistics.XamarinForms;
using Infragistics.XamarinForms.Controls.Charts;
using BrushTypeConverter = Infragistics.XamarinForms.BrushTypeConverter;
using jalvivo.Converters;
using jalvivo.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
	public partial class ProgressPage : ContentPage
	{
		/// <summary>
		/// Unlike the other tiles these are kept as fields, reachable elsewhere in the class once
		/// InitializeComponent has assigned them.
		/// </summary>
		private StatsTile BestScoreTile;
		private StatsTile PremiumTile;

		private void InitializeComponent()
		{
			var visibilityConverter = new StateVisibilityConverter();
			Shell.SetTitleView(this, new TitleBar());
			Resources.Add("Converter1", visibilityConverter);

			var unavailableLabel = new Label
			{
				Style = (Style)FindResource("ParagraphText"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Text = "Statistics Currently Unavailable"
			};
			unavailableLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("StatisticsAvailable", converter: visibilityConverter, converterParameter: "false"));

			var statisticsGrid = new Grid { Margin = new Thickness(20, 0) };
			statisticsGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("StatisticsAvailable", converter: visibilityConverter, converterParameter: "true"));
			statisticsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			statisticsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			// Page heading
			var headerLabel = new Label
			{
				Text = "Your Mileage",
				Style = (Style)FindResource("TitleText"),
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0, 10, 0, 0)
			};
			headerLabel.SetBinding(Label.FontSizeProperty, new Binding(".", source: App.fontSizes30));
			var headerText = new FormattedString();
			var yourSpan = CreateTitleSpan(App.fontSizes30);
			yourSpan.Text = "Your ";
			headerText.Spans.Add(yourSpan);
			var statisticsSpan = CreateTitleSpan(App.fontSizes30);
			statisticsSpan.Text = "Statistics";
			statisticsSpan.FontAttributes = FontAttributes.Bold;
			headerText.Spans.Add(statisticsSpan);
			headerLabel.FormattedText = headerText;
			statisticsGrid.Children.Add(headerLabel);

			// No data message
			var noDataGrid = new Grid();
			Grid.SetRow(noDataGrid, 1);
			noDataGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("NoDataFound", converter: visibilityConverter, converterParameter: "true"));
			noDataGrid.Children.Add(new Label
			{
				Style = (Style)FindResource("TitleText"),
				Text = "Data Not Found",
				Margin = new Thickness(0, 15, 0, 0),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontSize = 20
			});
			statisticsGrid.Children.Add(noDataGrid);

			var statisticsLayout = new StackLayout();
			Grid.SetRow(statisticsLayout, 1);
			statisticsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("NoDataFound", converter: visibilityConverter, converterParameter: "false"));

			var sinceLabel = new Label
			{
				Style = (Style)FindResource("TitleText"),
				Text = "",
				Margin = new Thickness(20),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				FontSize = 18
			};
			var sinceText = new FormattedString();
			var sinceSpan = CreateTitleSpan(App.fontSizes15);
			sinceSpan.Text = "How you've been doing since ";
			sinceText.Spans.Add(sinceSpan);
			var startDateSpan = CreateTitleSpan(App.fontSizes15);
			startDateSpan.SetBinding(Span.TextProperty, new Binding("CurrentStatistics.StartDate", stringFormat: "{0:dd/MM/yyyy}"));
			startDateSpan.FontAttributes = FontAttributes.Bold;
			sinceText.Spans.Add(startDateSpan);
			sinceLabel.FormattedText = sinceText;
			statisticsLayout.Children.Add(sinceLabel);

			// Journey distances and counts
			var journeyGrid = CreateGrid(2);
			var averageDistanceTile = CreateTile("Avg Journey Distance", "CurrentStatistics.AverageJourneyMiles");
			averageDistanceTile.SetValue(StatsTile.TextProperty, "Miles");
			journeyGrid.Children.Add(averageDistanceTile);
			var journeyCountTile = CreateTile("Total Number of Journeys", "CurrentStatistics.NumberOfJourneys");
			journeyCountTile.SetValue(StatsTile.TextProperty, "Journeys");
			Grid.SetColumn(journeyCountTile, 1);
			journeyGrid.Children.Add(journeyCountTile);
			statisticsLayout.Children.Add(journeyGrid);

			var longestGrid = CreateGrid(2);
			var longestDistanceTile = CreateTile("Longest Journey Distance", "CurrentStatistics.LongestJourneyMiles");
			longestDistanceTile.SetBinding(StatsTile.TextProperty, new Binding("CurrentStatistics.MaxJourneyLengthMetersDate", stringFormat: "{0:dd/MM/yyyy}"));
			longestGrid.Children.Add(longestDistanceTile);
			var longestTimeTile = CreateTile("Longest Journey Time", "CurrentStatistics.MaxJourneyLengthTimespan");
			longestTimeTile.SetBinding(StatsTile.TextProperty, new Binding("CurrentStatistics.MaxJourneyLengthSecondsDate", stringFormat: "{0:dd/MM/yyyy}"));
			Grid.SetColumn(longestTimeTile, 1);
			longestGrid.Children.Add(longestTimeTile);
			statisticsLayout.Children.Add(longestGrid);

			// Miles by day of week
			statisticsLayout.Children.Add(CreateSectionTitle("Miles By Day Of Week"));
			var dayOfWeekChart = CreateChart("DayOfWeek");
			dayOfWeekChart.SetBinding(XamDomainChart.TitleProperty, new Binding("DayOfWeekTitle"));
			statisticsLayout.Children.Add(dayOfWeekChart);

			var daysGrid = CreateGrid(2);
			var journeysPerDayTile = CreateTile("Avg Journeys Per Day", "CurrentStatistics.AverageJourneysPerDay");
			journeysPerDayTile.SetValue(StatsTile.TextProperty, "Journeys");
			daysGrid.Children.Add(journeysPerDayTile);
			var daysDrivenTile = CreateTile("Days Driven", "CurrentStatistics.TotalDaysDriven");
			Grid.SetColumn(daysDrivenTile, 1);
			daysDrivenTile.SetValue(StatsTile.TextProperty, "Days");
			daysGrid.Children.Add(daysDrivenTile);
			statisticsLayout.Children.Add(daysGrid);

			BestScoreTile = CreateTile("Best Score Date", "CurrentStatistics.BestScoreDate", "{0:dd/MM/yyyy}");
			BestScoreTile.StyleId = "BestScoreTile";
			statisticsLayout.Children.Add(BestScoreTile);

			var batteryGrid = CreateGrid(1);
			var batteryTile = CreateTile("Current Battery Level", "CurrentStatistics.BatteryLevel", "{0}%");
			batteryTile.SetValue(StatsTile.TextProperty, "Don't forget to charge it");
			batteryGrid.Children.Add(batteryTile);
			statisticsLayout.Children.Add(batteryGrid);

			PremiumTile = CreateTile("Forecasted Premium", "LatestScore.ForecastPremium", "£{0}");
			PremiumTile.StyleId = "PremiumTile";
			PremiumTile.SetBinding(StatsTile.TextProperty, new Binding("LatestScore.ScoreDate", stringFormat: "{0:dd/MM/yyyy}"));
			statisticsLayout.Children.Add(PremiumTile);

			// Vehicle details
			var vehicleTitle = CreateSectionTitle("DVLA Details");
			vehicleTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentStatistics.MOTDueDaysLeft", converter: visibilityConverter, converterParameter: "NOTZERO"));
			statisticsLayout.Children.Add(vehicleTitle);

			var vehicleDescription = new Label
			{
				Style = (Style)FindResource("ParagraphText"),
				TextColor = Color.Gray,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				FontSize = 15
			};
			vehicleDescription.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentStatistics.MOTDueDaysLeft", converter: visibilityConverter, converterParameter: "NOTZERO"));
			vehicleDescription.SetBinding(Label.TextProperty, new Binding("CurrentStatistics.DVSADescription"));
			statisticsLayout.Children.Add(vehicleDescription);

			var dueDatesGrid = CreateGrid(2);
			dueDatesGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentStatistics.MOTDueDaysLeft", converter: visibilityConverter, converterParameter: "NOTZERO"));
			var motTile = CreateTile("MOT Due Date", "CurrentStatistics.MOTDueDate", "{0}");
			motTile.SetBinding(StatsTile.TextProperty, new Binding("CurrentStatistics.MOTDueDaysLeft"));
			dueDatesGrid.Children.Add(motTile);
			var taxTile = CreateTile("Road Tax Due Date", "CurrentStatistics.TaxDueDate", "{0}");
			Grid.SetColumn(taxTile, 1);
			taxTile.SetBinding(StatsTile.TextProperty, new Binding("CurrentStatistics.TaxDueDaysLeft"));
			dueDatesGrid.Children.Add(taxTile);
			statisticsLayout.Children.Add(dueDatesGrid);

			// Journeys by time of day
			statisticsLayout.Children.Add(CreateSectionTitle("Percentage of Journeys By Time"));
			var timeChart = CreateChart("JourneysByTime");
			timeChart.SetValue(XamXYChart.XAxisLabelAngleProperty, 90d);
			statisticsLayout.Children.Add(timeChart);

			var timeslotGrid = CreateGrid(2);
			for (int i = 0; i < 4; i++)
			{
				timeslotGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			}
			string[] timeslots = { "00:00-05:59:", "06:00-08:59:", "09:00-15:59:", "16:00-18:59:", "19:00-21:59:", "22:00-23:59:" };
			for (int i = 0; i < timeslots.Length; i++)
			{
				var slotLabel = new Label
				{
					FontSize = 15,
					Text = timeslots[i],
					HorizontalTextAlignment = TextAlignment.End,
					Style = (Style)FindResource("TitleText")
				};
				Grid.SetRow(slotLabel, i);
				timeslotGrid.Children.Add(slotLabel);
			}
			for (int i = 0; i < timeslots.Length; i++)
			{
				var percentageLabel = new Label { FontSize = 15 };
				percentageLabel.SetBinding(Label.TextProperty, new Binding($"CurrentStatistics.Timeslot{i + 1}Percentage", stringFormat: "{0}%"));
				Grid.SetColumn(percentageLabel, 1);
				Grid.SetRow(percentageLabel, i);
				timeslotGrid.Children.Add(percentageLabel);
			}
			statisticsLayout.Children.Add(timeslotGrid);
			statisticsGrid.Children.Add(statisticsLayout);

			var footer = new LastUpdateFooter();
			Grid.SetRow(footer, 6);
			footer.SetBinding(LastUpdateFooter.DataTimeProperty, new Binding("DataTime"));
			footer.SetBinding(LastUpdateFooter.DataTimeTicksProperty, new Binding("DataTimeTicks"));
			statisticsGrid.Children.Add(footer);

			var busyIndicator = new ActivityIndicator();
			busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy"));
			Grid.SetRowSpan(busyIndicator, 6);
			busyIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));
			busyIndicator.Color = Color.White;
			busyIndicator.BackgroundColor = (Color)FindResource("PrimaryColor");
			busyIndicator.Opacity = 0.5;
			busyIndicator.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy"));
			statisticsGrid.Children.Add(busyIndicator);

			var pageLayout = new StackLayout();
			pageLayout.Children.Add(unavailableLabel);
			pageLayout.Children.Add(statisticsGrid);
			Content = new ScrollView { Content = pageLayout };
		}

		private object FindResource(string key)
		{
			// Page resources win over application resources; a key in neither yields null, so a
			// (Style) cast gives no style instead of throwing.
			if (Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources.TryGetValue(key, out value) ? value : null;
		}

		private Span CreateTitleSpan(double fontSize)
		{
			var span = new Span { Style = (Style)FindResource("TitleText") };
			// The binding's source is the passed number itself, so the span takes that size rather
			// than a value from the binding context.
			span.SetBinding(Span.FontSizeProperty, new Binding(".", source: fontSize));
			return span;
		}

		private Label CreateSectionTitle(string text)
		{
			return new Label
			{
				Style = (Style)FindResource("TitleText"),
				Text = text,
				Margin = new Thickness(0, 15, 0, 0),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				FontSize = 25
			};
		}

		private static Grid CreateGrid(int columns)
		{
			var grid = new Grid();
			for (int i = 0; i < columns; i++)
			{
				// Star widths split the space evenly, so CreateGrid(2) gives two half-width
				// columns.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			}
			return grid;
		}

		private static StatsTile CreateTile(string title, string valuePath, string valueFormat = null)
		{
			var tile = new StatsTile();
			tile.SetValue(StatsTile.TitleProperty, title);
			// A null format shows the bound value unformatted.
			tile.SetBinding(StatsTile.ValueProperty, new Binding(valuePath, stringFormat: valueFormat));
			return tile;
		}

		private static XamCategoryChart CreateChart(string itemsSourcePath)
		{
			var chart = new XamCategoryChart();
			chart.SetBinding(XamDomainChart.ItemsSourceProperty, new Binding(itemsSourcePath, BindingMode.TwoWay));
			// Keeps a data property named Value2 out of the plotted series.
			chart.SetValue(XamDomainChart.ExcludedPropertiesProperty, new StringArrayTypeConverter().ConvertFromInvariantString("Value2"));
			chart.BackgroundColor = Color.Transparent;
			chart.SetValue(XamDomainChart.OutlinesProperty, new BrushCollectionTypeConverter().ConvertFromInvariantString("#0086EF"));
			chart.SetValue(XamDomainChart.MarkerOutlinesProperty, new BrushCollectionTypeConverter().ConvertFromInvariantString("#0086EF"));
			chart.SetValue(XamDomainChart.BrushesProperty, new BrushCollectionTypeConverter().ConvertFromInvariantString("#0086EF"));
			chart.SetValue(XamXYChart.XAxisLabelTextColorProperty, new BrushTypeConverter().ConvertFromInvariantString("DarkGray"));
			chart.SetValue(XamXYChart.YAxisLabelTextColorProperty, new BrushTypeConverter().ConvertFromInvariantString("DarkGray"));
			// Category labels come from each item's Name property, and an interval of 1 labels
			// every category.
			chart.SetValue(XamXYChart.XAxisLabelProperty, "Name");
			chart.SetValue(XamCategoryChart.XAxisIntervalProperty, 1d);
			chart.SetValue(XamDomainChart.TitleTextColorProperty, new BrushTypeConverter().ConvertFromInvariantString("DarkGray"));
			chart.Margin = new Thickness(10);
			chart.SetValue(XamCategoryChart.IsTransitionInEnabledProperty, true);
			chart.SetValue(XamDomainChart.TransitionDurationProperty, 1000);
			return chart;
		}
	}
}

/*
 * Builds the mileage page in code as a pull-to-refresh scrolling grid whose labels, messages and
 * debug controls bind to the page's context, with visibility driven by `State` through a converter
 * given pipe-separated state names.
 */
using Microcharts;
using SkiaSharp;
using System;
using System.Diagnostics;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Infragistics.XamarinForms.Controls.Gauges;
using jalvivo.Converters;
using jalvivo.Models;
using jalvivo.Resources;
using jalvivo.Views.Controls;

namespace jalvivo.Views
{
    public partial class MileagePage : ContentPage
    {
        private FAQBanner FaqBanner;
        private XamRadialGauge Gauge;
        private RadialGaugeRange GaugeRange;
        private Button btnHistory;
        private Grid DebugPanel;
        private Slider debugSlider;
        private Picker DebugControl;

        /// <summary>
        /// The message stacks all sit in grid row 4, and the normal and red figure labels share
        /// cells, so the state bindings decide which of the overlapping views shows.
        /// </summary>
        private void InitializeComponent()
        {
            Shell.SetTitleView(this, new TitleBar());
            Resources.Add("Converter1", new StateVisibilityConverter());
            var converter = (IValueConverter)Resources["Converter1"];

            Binding StateBinding(string states) =>
                new Binding("State", converter: converter, converterParameter: states);

            var brushConverter = new Infragistics.XamarinForms.BrushTypeConverter();

            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.OneWay));
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("RefreshCommand"));

            var scrollView = new ScrollView();

            var mainGrid = new Grid();
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Urgent banner
            var urgentLabel = new Label
            {
                Text = "URGENT",
                Style = (Style)Application.Current.Resources["TitleText"],
                TextColor = Color.Red,
                FontSize = App.fontSizes30,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 10, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            urgentLabel.SetBinding(VisualElement.IsVisibleProperty, StateBinding("MILEAGE3|MILEAGE4"));
            Grid.SetRow(urgentLabel, 0);
            mainGrid.Children.Add(urgentLabel);

            // Header
            var headerStack = new StackLayout();
            Grid.SetRow(headerStack, 1);
            FaqBanner = new FAQBanner();
            headerStack.Children.Add(FaqBanner);

            var titleLabel = new Label
            {
                Text = "Your Mileage",
                Style = (Style)Application.Current.Resources["TitleText"],
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = App.fontSizes30,
                Margin = new Thickness(0, 30, 0, 0)
            };
            var titleText = new FormattedString();
            titleText.Spans.Add(new Span
            {
                Text = "Your ",
                Style = (Style)Application.Current.Resources["TitleText"],
                FontSize = App.fontSizes30
            });
            titleText.Spans.Add(new Span
            {
                Text = "Mileage",
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["TitleText"],
                FontSize = App.fontSizes30
            });
            titleLabel.FormattedText = titleText;
            headerStack.Children.Add(titleLabel);
            mainGrid.Children.Add(headerStack);

            // Gauge
            Gauge = new XamRadialGauge
            {
                TransitionDuration = 800,
                MinimumValue = 0,
                BackingShape = RadialGaugeBackingShape.Fitted
            };
            Grid.SetRow(Gauge, 2);
            Gauge.SetValue(XamRadialGauge.BackingBrushProperty, brushConverter.ConvertFromInvariantString("White"));
            Gauge.SetValue(XamRadialGauge.NeedleBrushProperty, brushConverter.ConvertFromInvariantString("Blue"));
            Gauge.LabelExtent = 0.7;
            Gauge.BackingCornerRadius = 15;
            Gauge.BackingOuterExtent = 0.9;
            Gauge.FormatLabel += Gauge_OnFormatLabel;
            Gauge.BackingInnerExtent = 0.2;
            Gauge.BackingOversweep = 5;
            Gauge.BackingStrokeThickness = 5;

            GaugeRange = new RadialGaugeRange();
            GaugeRange.SetValue(RadialGaugeRange.BrushProperty, brushConverter.ConvertFromInvariantString("Yellow"));
            GaugeRange.OuterStartExtent = 0.4;
            GaugeRange.OuterEndExtent = 0.3;
            Gauge.Ranges.Add(GaugeRange);
            mainGrid.Children.Add(Gauge);

            // Figures
            var detailsGrid = new Grid { Margin = new Thickness(20) };
            Grid.SetRow(detailsGrid, 3);
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            detailsGrid.Children.Add(new Label { Text = "Current Mileage:" }, 0, 0);
            detailsGrid.Children.Add(new Label { Text = "Declared Mileage:" }, 0, 1);
            detailsGrid.Children.Add(new Label { Text = "Number of days until Policy Expires:" }, 0, 2);
            detailsGrid.Children.Add(new Label { Text = "Predicted Days until Mileage Expires:" }, 0, 3);

            var totalMilesLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            totalMilesLabel.SetBinding(Label.TextProperty, new Binding("LatestMileage.TotalMiles", stringFormat: "{0:F0} miles"));
            totalMilesLabel.SetBinding(VisualElement.IsVisibleProperty, StateBinding("MILEAGE0|NOLOMILES|UNKNOWN"));
            detailsGrid.Children.Add(totalMilesLabel, 1, 0);

            var totalMilesWarningLabel = new Label { TextColor = Color.Red, HorizontalTextAlignment = TextAlignment.End };
            totalMilesWarningLabel.SetBinding(Label.TextProperty, new Binding("LatestMileage.TotalMiles", stringFormat: "{0:F0} miles"));
            totalMilesWarningLabel.SetBinding(VisualElement.IsVisibleProperty, StateBinding("MILEAGE3|MILEAGE2|MILEAGE4|MILEAGE1"));
            detailsGrid.Children.Add(totalMilesWarningLabel, 1, 0);

            var quotaLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            quotaLabel.SetBinding(Label.TextProperty, new Binding("LatestMileage.QuotaMiles", stringFormat: "{0} miles"));
            detailsGrid.Children.Add(quotaLabel, 1, 1);

            var expiryLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            expiryLabel.SetBinding(Label.TextProperty, new Binding("LatestMileage.DaysToExpiry", stringFormat: "{0} days"));
            detailsGrid.Children.Add(expiryLabel, 1, 2);

            var forecastLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            forecastLabel.SetBinding(Label.TextProperty, new Binding("LatestMileage.ForecastDaysRemaining", stringFormat: "{0} days"));
            forecastLabel.SetBinding(VisualElement.IsVisibleProperty, StateBinding("MILEAGE0|NOLOMILES|UNKNOWN"));
            detailsGrid.Children.Add(forecastLabel, 1, 3);

            var forecastWarningLabel = new Label { TextColor = Color.Red, HorizontalTextAlignment = TextAlignment.End };
            forecastWarningLabel.SetBinding(Label.TextProperty, new Binding("LatestMileage.ForecastDaysRemaining", stringFormat: "{0} days"));
            forecastWarningLabel.SetBinding(VisualElement.IsVisibleProperty, StateBinding("MILEAGE3|MILEAGE2|MILEAGE4|MILEAGE1"));
            detailsGrid.Children.Add(forecastWarningLabel, 1, 3);

            mainGrid.Children.Add(detailsGrid);

            // On track
            var onTrackStack = new StackLayout();
            onTrackStack.SetBinding(VisualElement.IsVisibleProperty, StateBinding("MILEAGE0"));
            Grid.SetRow(onTrackStack, 4);
            onTrackStack.Children.Add(new Label
            {
                Style = (Style)Application.Current.Resources["ParagraphText"],
                Text = "Good News.",
                Margin = new Thickness(10)
            });
            onTrackStack.Children.Add(new Label
            {
                Style = (Style)Application.Current.Resources["ParagraphText"],
                Text = "You are on track to remain within your policy limit.",
                Margin = new Thickness(10, 10, 10, 40)
            });
            mainGrid.Children.Add(onTrackStack);

            // May exceed limit
            var mayExceedStack = new StackLayout();
            mayExceedStack.SetBinding(VisualElement.IsVisibleProperty, StateBinding("MILEAGE2|MILEAGE1"));
            Grid.SetRow(mayExceedStack, 4);
            mayExceedStack.Children.Add(new Label
            {
                Style = (Style)Application.Current.Resources["ParagraphText"],
                Text = "We anticipate that you will reach your mileage limit before the end of your policy and may need to increase your limit to avoid cancellation.",
                TextColor = Color.Red,
                Margin = new Thickness(10, 10, 10, 40)
            });
            mainGrid.Children.Add(mayExceedStack);

            // Will exceed limit
            var willExceedStack = new StackLayout();
            willExceedStack.SetBinding(VisualElement.IsVisibleProperty, StateBinding("MILEAGE3"));
            Grid.SetRow(willExceedStack, 4);
            willExceedStack.Children.Add(new Label
            {
                Style = (Style)Application.Current.Resources["ParagraphText"],
                Text = "We anticipate that you will reach your mileage limit before the end of your policy and will need to increase your limit to avoid cancellation.",
                Margin = new Thickness(10),
                TextColor = Color.Red
            });
            var willExceedCallLabel = new Label
            {
                Style = (Style)Application.Current.Resources["ParagraphText"],
                Margin = new Thickness(10, 10, 10, 30),
                TextColor = Color.Red
            };
            var willExceedCallText = new FormattedString();
            willExceedCallText.Spans.Add(new Span { Text = "Please call us now on " });
            var willExceedNumberSpan = new Span();
            willExceedNumberSpan.SetBinding(Span.TextProperty, new Binding("User.SupportNumber"));
            willExceedCallText.Spans.Add(willExceedNumberSpan);
            willExceedCallLabel.FormattedText = willExceedCallText;
            willExceedStack.Children.Add(willExceedCallLabel);
            mainGrid.Children.Add(willExceedStack);

            // Quota used up
            var usedUpStack = new StackLayout();
            usedUpStack.SetBinding(VisualElement.IsVisibleProperty, StateBinding("MILEAGE4"));
            Grid.SetRow(usedUpStack, 4);
            var usedUpLabel = new Label
            {
                Style = (Style)Application.Current.Resources["ParagraphText"],
                Margin = new Thickness(10),
                TextColor = Color.Red
            };
            var usedUpText = new FormattedString();
            usedUpText.Spans.Add(new Span { Text = "You have used all of your " });
            var quotaSpan = new Span();
            quotaSpan.SetBinding(Span.TextProperty, new Binding("LatestMileage.QuotaMiles"));
            usedUpText.Spans.Add(quotaSpan);
            usedUpText.Spans.Add(new Span { Text = " mileage quota.  The mileage quota will have to be increased to meet your policy requirements." });
            usedUpLabel.FormattedText = usedUpText;
            usedUpStack.Children.Add(usedUpLabel);

            var usedUpCallLabel = new Label
            {
                Style = (Style)Application.Current.Resources["ParagraphText"],
                Text = "Please call us now on  {{getSupportNumber()}} to discuss your options.",
                Margin = new Thickness(10, 10, 10, 30),
                TextColor = Color.Red
            };
            var usedUpCallText = new FormattedString();
            usedUpCallText.Spans.Add(new Span { Text = "Please call us now on " });
            var usedUpNumberSpan = new Span();
            usedUpNumberSpan.SetBinding(Span.TextProperty, new Binding("User.SupportNumber"));
            usedUpCallText.Spans.Add(usedUpNumberSpan);
            usedUpCallText.Spans.Add(new Span { Text = " to discuss your options." });
            usedUpCallLabel.FormattedText = usedUpCallText;
            usedUpStack.Children.Add(usedUpCallLabel);
            mainGrid.Children.Add(usedUpStack);

            // History
            btnHistory = new Button
            {
                Text = "History",
                HeightRequest = 70,
                Style = (Style)Application.Current.Resources["RegisterButton"]
            };
            Grid.SetRow(btnHistory, 5);
            btnHistory.Clicked += btnHistoryClicked;
            mainGrid.Children.Add(btnHistory);

            // Data time
            var dataTimeStack = new StackLayout();
            Grid.SetRow(dataTimeStack, 6);
            var dataTimeLabel = new Label
            {
                Style = (Style)Application.Current.Resources["TitleText"],
                FontSize = App.fontSizes10,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center
            };
            dataTimeLabel.SetBinding(Label.TextProperty, new Binding("DataTime", stringFormat: AppResources.APIRefresh));
            dataTimeStack.Children.Add(dataTimeLabel);

            var dataTimeTicksLabel = new Label
            {
                Style = (Style)Application.Current.Resources["TitleText"],
                TextColor = Color.Gray,
                FontSize = 9,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center
            };
            dataTimeTicksLabel.SetBinding(Label.TextProperty, new Binding("DataTimeTicks"));
            dataTimeStack.Children.Add(dataTimeTicksLabel);
            mainGrid.Children.Add(dataTimeStack);

            // Debug panel
            DebugPanel = new Grid { IsVisible = false };
            Grid.SetRow(DebugPanel, 7);
            DebugPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            DebugPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });

            var debugTitleLabel = new Label
            {
                Text = "Debug Panel",
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"],
                TextColor = Color.White
            };
            Grid.SetRow(debugTitleLabel, 0);
            DebugPanel.Children.Add(debugTitleLabel);

            var debugStack = new StackLayout();
            Grid.SetRow(debugStack, 1);

            debugSlider = new Slider { Maximum = 20000, Minimum = 0 };
            debugSlider.SetBinding(Slider.ValueProperty, new Binding("LatestMileage.TotalMiles", BindingMode.TwoWay));
            debugStack.Children.Add(debugSlider);

            var declaredStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            var declaredLabel = new Label
            {
                Text = "Declared Mileage",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = (Color)Application.Current.Resources["PrimaryColor"],
                Margin = new Thickness(5)
            };
            Grid.SetRow(declaredLabel, 0);
            declaredStack.Children.Add(declaredLabel);

            var declaredEntry = new Xamarin.Forms.Entry { Keyboard = Keyboard.Numeric };
            declaredEntry.SetBinding(Xamarin.Forms.Entry.TextProperty, new Binding("LatestMileage.QuotaMiles", BindingMode.TwoWay));
            declaredStack.Children.Add(declaredEntry);
            debugStack.Children.Add(declaredStack);

            DebugControl = new Picker { Title = "" };
            DebugControl.SetBinding(Picker.SelectedItemProperty, new Binding("State", BindingMode.TwoWay));
            DebugControl.ItemsSource = new string[]
            {
                "NOLOMILES",
                "MILEAGE0",
                "MILEAGE1",
                "MILEAGE2",
                "MILEAGE3",
                "MILEAGE4",
                "UNKNOWN"
            };
            debugStack.Children.Add(DebugControl);

            DebugPanel.Children.Add(debugStack);
            mainGrid.Children.Add(DebugPanel);

            scrollView.Content = mainGrid;
            refreshView.Content = scrollView;
            Content = refreshView;
        }
    }
}

/*
 * Shows journeys in a grouped list and a chart, and shares one JourneysViewModel with the detail
 * page it opens. Selecting a row stores the journey on the view model and pushes a JourneyPage.
 * Coming back to the page clears the selection so the same row can be picked again. Errors are
 * sent to crash tracking instead of being thrown.
 */
using jalvivo.Models;
using jalvivo.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JourneysPage
    {
        /// <summary>
        /// One instance lives as long as the page, so the pushed detail page works on the same
        /// state.
        /// </summary>
        private readonly JourneysViewModel vm = new JourneysViewModel();

        public JourneysPage()
        {
            try
            {
                InitializeComponent();

                BindingContext = vm;
                JourneyChart.ItemsSource = vm.ChartJourneys;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs before the selection is cleared, so it scrolls to the row picked last.
            GroupedView.ScrollTo(GroupedView.SelectedItem, ScrollToPosition.Start, true);
            vm.IsBusy = false;
            GroupedView.SelectionMode = ListViewSelectionMode.None;
            GroupedView.SelectedItem = null;
            GroupedView.SelectionMode = ListViewSelectionMode.Single;

            App.TrackEvent(AppConstants.Pages.journey, "view");
            Analytics.TrackEvent("Page Viewed",
                           new System.Collections.Generic.Dictionary<string, string>{
                                    {"name", "Journeys Page"}});

            FaqBanner.Load();
        }

        async void GroupedView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                vm.SelectedJourney = e.SelectedItem as Journey;
                // A null item, such as when OnAppearing clears the selection, only resets
                // SelectedJourney and does not navigate.
                if (e.SelectedItem != null)
                {
                    // Navigate to Journey Details Page
                    await Navigation.PushAsync(new JourneyPage(vm) { BindingContext = vm });
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}

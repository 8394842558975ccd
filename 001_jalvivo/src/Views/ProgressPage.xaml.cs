/*
 * Shows progress data from one ProgressViewModel, reloading it each time the page appears. It
 * shows or hides two tiles by app type and logs a page view with two trackers.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using jalvivo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressPage : ContentPage
    {
        private ProgressViewModel vm = new ProgressViewModel();

        public ProgressPage()
        {
            // The binding context is set before the XAML loads, so bindings find vm as they are
            // created.
            BindingContext = vm;

            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                // XAML load failures are reported to App Center, not rethrown, so construction
                // still finishes.
                Crashes.TrackError(e);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reloads on every appearance, not only the first.
            vm.LoadData(false);

            // Only "Advanced" or "Expiring" hide both tiles; any other value, null included, shows
            // them.
            if (App.AppViewModel.AppType == "Advanced" || App.AppViewModel.AppType == "Expiring")
            {
                PremiumTile.IsVisible = false;

                BestScoreTile.IsVisible = false;
            }
            else
            {
                PremiumTile.IsVisible = true;

                BestScoreTile.IsVisible = true;
            }

            // The view is logged twice: through App.TrackEvent and through App Center Analytics.
            App.TrackEvent(AppConstants.Pages.statistics, "view");

            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string>
            {
                { "name", "Statistics" }
            });
        }

    }
}

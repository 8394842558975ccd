/*
 * Code-behind for a score screen that binds to its own ScoreViewModel and hands that same instance
 * to the history page it opens. Each time the page appears, it shows or hides a debug panel from
 * an app-wide flag and decides which of grid rows 2 and 3 takes the remaining space. It also
 * records the view through App.TrackEvent and App Center Analytics. A carousel help overlay walks
 * through the layout, and while it is open the history button is hidden. Other handlers dial
 * support or renewal numbers, log out, or open journeys.
 */
using System;
using System.Collections.Generic;
using jalvivo.Services;
using jalvivo.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScorePage : ContentPage
    {
        /// <summary>
        /// One instance for the page's lifetime; both history pages receive it, so they read the
        /// same score data.
        /// </summary>
        private ScoreViewModel vm = new ScoreViewModel();

        public ScorePage()
        {
            try
            {
                InitializeComponent();
                BindingContext = vm;
                // Sets the current thread's culture to en-GB after binding. If anything in this
                // block throws, the error goes to App Center Crashes and is swallowed, so the page
                // can appear without its binding.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Grows the history button back to full size over 500 ms, reversing the shrink done in
            // OnDisappearing.
            btnHistory.ScaleTo(1, 500);

            if (App.AppViewModel.IsDebug)
            {
                DebugPanel.IsVisible = true;
            }
            else
            {
                DebugPanel.IsVisible = false;
            }

            // For Advanced or Expiring apps, row 2 takes the star space unless State is
            // "A2NOTSCORED", in which case row 3 does. Every other app type gives row 3 the space.
            // This assumes the XAML grid has at least four rows.
            if (App.AppViewModel.AppType == "Advanced" || App.AppViewModel.AppType == "Expiring")
            {
                if (vm.State != "A2NOTSCORED")
                {
                    layoutGrid.RowDefinitions[2].Height = GridLength.Star;
                    layoutGrid.RowDefinitions[3].Height = GridLength.Auto;
                }
                else
                {
                    layoutGrid.RowDefinitions[3].Height = GridLength.Star;
                    layoutGrid.RowDefinitions[2].Height = GridLength.Auto;
                }
            }
            else
            {
                layoutGrid.RowDefinitions[3].Height = GridLength.Star;
                layoutGrid.RowDefinitions[2].Height = GridLength.Auto;
            }
            
            App.TrackEvent(AppConstants.Pages.score, "view");
            Analytics.TrackEvent("Page Viewed", new Dictionary<string,string>             
            {
                { "name", "ScorePage" }
            });

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Shrinks the button to 0.1 so the next OnAppearing has something to animate.
            btnHistory.ScaleTo(0.1, 500);
        }


        async void Button_OnClicked(object sender, EventArgs e)
        {
            // Picks the history page variant by app type; either way the shared view model is
            // passed as both constructor argument and binding context.
            if (App.AppViewModel.AppType == "Advanced" || App.AppViewModel.AppType== "Expiring")
            {
                await Navigation.PushAsync(new ScoreHistoryPageAdvanced(vm) { BindingContext = vm });
            }
            else
            {
                await Navigation.PushAsync(new ScoreHistoryPage(vm) { BindingContext = vm });
            }
        }

        private void btnCall_Clicked(object sender, EventArgs e)
        {
            try
            {
                // If the device has no dialer, this throws FeatureNotSupportedException and the
                // tel: URI is launched instead. OpenAsync is not awaited, so its errors never
                // reach the catch below.
                PhoneDialer.Open(App.User.SupportNumber);
            }
            catch (FeatureNotSupportedException)
            {
                Launcher.OpenAsync(new System.Uri("tel:" + App.User.SupportNumber));
            }
            catch (Exception genEx)
            {
                // Other error has occurred.
                Crashes.TrackError(genEx);
            }
        }

        private void btnCallRenewal_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Same dialer-then-URI fallback, using the renewal number.
                PhoneDialer.Open(App.User.RenewalNumber);
            }
            catch (FeatureNotSupportedException)
            {
                Launcher.OpenAsync(new System.Uri("tel:" + App.User.RenewalNumber));
            }
            catch (Exception genEx)
            {
                // Other error has occurred.
                Crashes.TrackError(genEx);
            }
        }


        /// <summary>
        /// One handler serves several buttons and branches on their caption text, so changing a
        /// caption in XAML changes what it does. Close or Skip dismiss the overlay and restore the
        /// history button; Next moves the carousel one item forward.
        /// </summary>
        private void Button_Clicked_1(object sender, EventArgs e)
        {
            if (((Button)sender).Text == "Close" || ((Button)sender).Text == "Skip")
            {
                HelpOverlay.IsVisible = false;
                HelpOverlay.IsEnabled = false;
                frmGridHighLight.BackgroundColor = Color.Transparent;
                frmGridHighLight.BorderColor = Color.Transparent;
                HelpOverlay.IsVisible = false;
                HelpOverlay.IsEnabled = false;
                frmSummary.BorderColor = Color.Transparent;
                btnHistory.IsVisible = true;
                btnHistory.IsEnabled = true;
            }
            
            if (((Button)sender).Text == "Next")
            {
                HelpOverlay.ScrollTo(HelpOverlay.Position + 1, -1, ScrollToPosition.MakeVisible);
            }
        }

        /// <summary>
        /// Toggles the overlay. Opening it tints the highlight frame and resets Position to 0, so
        /// the tour always starts at the first item.
        /// </summary>
        private void ShowHelp_Clicked(object sender, EventArgs e)
        {
            if (HelpOverlay.IsVisible)
            {
                frmGridHighLight.BackgroundColor = Color.Transparent;
                frmGridHighLight.BorderColor = Color.Transparent;
                HelpOverlay.IsVisible = false;
                HelpOverlay.IsEnabled = false;
                frmSummary.BorderColor = Color.Transparent;
                btnHistory.IsEnabled = true;
                btnHistory.IsVisible = true;
            }
            else
            {
                frmGridHighLight.BackgroundColor = Color.FromHex("#800086EF");
                frmGridHighLight.BorderColor = Color.DarkGray;

                HelpOverlay.IsVisible = true;
                HelpOverlay.IsEnabled = true;
                frmSummary.BorderColor = Color.DarkGray;
                btnHistory.IsEnabled = false;
                btnHistory.IsVisible = false;
                HelpOverlay.Position = 0;
            }
        }

        private void HelpOverlay_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            CarouselView cv = sender as CarouselView;
            // The carousel position is used directly as the summary frame's grid row; for example,
            // at position 2 the frame moves to row 2. Carousel items must therefore follow the
            // grid's row order.
            frmSummary.SetValue(Grid.RowProperty, cv.Position);
        }

        private void BtnRegisterAgain_OnClicked(object sender, EventArgs e)
        {
            AuthService authService = new AuthService();
            authService.Logout(true, true);
        }

        private async void btnJourneys_Click(object sender, EventArgs e)
        {
            // Pushes a new JourneysPage on every tap.
            await Navigation.PushAsync(new JourneysPage());
        }
    }




}

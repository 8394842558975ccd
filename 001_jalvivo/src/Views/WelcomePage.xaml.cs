/*
 * Code-behind for the home page: each time the page appears it reloads the shared view model,
 * chooses one main action button from the user's status, runs entry animations, may request a
 * store review and swaps texts by app type. The same view model instance serves as binding context
 * and as the source of user data for these decisions. Button and tap handlers navigate through
 * Shell routes or request push permission, logging failures to crash reporting rather than letting
 * them escape.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;
using Xamarin.Essentials;
using jalvivo.Helpers;
using Xamarin.Forms.Xaml;
using jalvivo.ViewModels;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using jalvivo.Interfaces;
using Microcharts;
using Plugin.StoreReview;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage
    {

        /// <summary>
        /// One instance for the page's lifetime; bound once in the constructor and refreshed
        /// through LoadData on every appearance.
        /// </summary>
        ViewModels.HomeViewModel vm = new HomeViewModel();

        public Home ()
        {
            InitializeComponent ();
            this.BindingContext = vm;
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                Analytics.TrackEvent("Page Viewed", new Dictionary<string, string> { { "name", "WelcomePage" } });

                // Load before reading vm.User, since every visibility decision below depends on
                // the loaded user.
                vm.LoadData();

                if (!vm.User.isAuthenticated)
                {
                    btnRegister.IsVisible = false;
                    btnScore.IsVisible = false;
                    btnVerify.IsVisible = false;
                }

                // Register is the default; "verified" is checked after "ready", and a status
                // matches at most one of them, so, for example, "verified" selects btnVerify and
                // any other status keeps btnRegister.
                var btnMain = btnRegister;
                if(vm.User.Status == "ready")
                {
                    btnMain = btnScore;
                }

                if(vm.User.Status == "verified")
                {
                    btnMain = btnVerify;
                }

                // The chosen button is shown even when the unauthenticated branch above hid all
                // three.
                btnMain.IsVisible = true;

                // Opacity and scale are reset before the animations so they replay on every
                // appearance; the animations are not awaited and run together over 500 ms.
                grdSummary.Opacity = 0;

                imgFiat.Opacity = 0;

                lblWelcomeTo.Scale = 0.1;
                btnMain.Scale = 0.1;

                btnMain.ScaleTo(1, 500, Easing.BounceIn);
                lblWelcomeTo.ScaleTo(1, 500, Easing.BounceIn);
                imgFiat.FadeTo(1, 500);

                if (vm.User.Status == "ready")
                {
                    grdSummary.FadeTo(1, 500);
                }

                FaqBanner.Load();

                if (!App.reviewMade)
                {
                    try
                    {
                        if (App.friendApprovedTime.HasValue)
                        {
                            // A prompt happens only once 21 days have passed since the stored
                            // time; resetting it to now spaces further prompts at least 21 days
                            // apart, for example a time from day 0 prompts on day 22 and next on
                            // day 43 or later.
                            if(App.friendApprovedTime.Value.AddDays(21) < DateTime.Now)
                            {
                                CrossStoreReview.Current.RequestReview(false);
                                App.friendApprovedTime = DateTime.Now;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }

                if (App.AppViewModel.AppType == Constants.AppType.Advanced.ToString())
                {
                    lblAdvanced.IsVisible = true;
                }
                else
                {
                    lblAdvanced.IsVisible = false;
                }

                // Advanced and Expiring app types get the non-scored texts and battery frame only
                // for a "ready" user; every other case gets the standard texts.
                if(App.AppViewModel.AppType == Constants.AppType.Advanced.ToString() ||
                    App.AppViewModel.AppType == Constants.AppType.Expiring.ToString())
                {
                    // This reads App.User, not vm.User as the code above does.
                    if (App.User.Status == "ready")
                    {
                        frmBattery.IsVisible = true;
                        lblAdvancedDrivingStatus.IsVisible = true;
                        btnScore.Text = jalvivo.Resources.AppResources.btnScoreNonScored;
                        welcomePara1.Text = jalvivo.Resources.AppResources.WelcomePara1NonScored;
                        welcomePara2.Text = jalvivo.Resources.AppResources.WelcomePara2NonScored;
                    }
                    else
                    {
                        frmBattery.IsVisible = false;
                        lblAdvancedDrivingStatus.IsVisible = false;
                        btnScore.Text = jalvivo.Resources.AppResources.btnScore;
                        welcomePara1.Text = jalvivo.Resources.AppResources.WelcomePara1;
                        welcomePara2.Text = jalvivo.Resources.AppResources.WelcomePara2;
                    }
                }
                else
                {
                    frmBattery.IsVisible = false;
                    lblAdvancedDrivingStatus.IsVisible = false;
                    btnScore.Text = jalvivo.Resources.AppResources.btnScore;
                    welcomePara1.Text = jalvivo.Resources.AppResources.WelcomePara1;
                    welcomePara2.Text = jalvivo.Resources.AppResources.WelcomePara2;
                }

                App.TrackEvent(AppConstants.Pages.welcome, "view");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Shared click handler for the three main buttons, told apart by sender; routes starting
        /// with "//" are absolute Shell routes.
        /// </summary>
        private async void btnRegister_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (sender == btnRegister)
                {
                    await Shell.Current.GoToAsync("//account");
                }
                else if (sender == btnVerify)
                {
                    // The flag is set before navigating, so it is already in place when the terms
                    // route opens.
                    App.AppViewModel.Terms.AppTermsSignatureRequired = true;
                    await Shell.Current.GoToAsync("terms");
                }
                else
                {
                    await Shell.Current.GoToAsync("//score");
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("A problem has occurred.  Please try again.");
                Crashes.TrackError(ex);
            }
        }


        private async void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            try
            {
                if (sender == vwReferAd)
                {
                    await Shell.Current.GoToAsync("//refer");
                }
                else
                {
                    // Any tapped view other than the refer ad is handled as a push permission
                    // request; data is reloaded only when permission is granted, while PushEnabled
                    // is set either way.
                    if (DependencyService.Get<INotificationCheckerService>().requestPushPermission())
                    {
                        vm.LoadData();
                    }
                    vm.PushEnabled = true;
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}

/*
 * Shows a review page where the user can rate the app in the platform store or email feedback to
 * customer services, with the installed version and build displayed. The contact view model is
 * loaded in the constructor, and the feedback handler later reads its customer-services address.
 * Each appearance logs a page view to App Center analytics.
 */
using System;
using System.Collections.Generic;
using jalvivo.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.StoreReview;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewPage : ContentPage
    {
        private ContactViewModel vm;

        public ReviewPage()
        {
            vm = new ContactViewModel();
            // LoadData runs before InitializeComponent; the share handler depends on vm.Contacts
            // that it fills.
            vm.LoadData();

            InitializeComponent();

            // Version and build are joined by a colon, e.g. "1.2:34".
            lblVersion.Text = $"Currently Installed Version: {AppInfo.VersionString}:{AppInfo.BuildString}";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string> { { "name", "Review Page" } });
        }

        private async void BtnAppStore_OnClicked(object sender, EventArgs e)
        {
            string appid;
            // Android passes the package name; every other platform gets the separate store id
            // string.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                appid = "uk.co.talvetec.jalvivo";
            }
            else
            {
                appid = "APP_STORE_APP_ID";
            }

            // Set before the store opens, so it records the tap, not a finished review.
            App.reviewMade = true;
            CrossStoreReview.Current.OpenStoreReviewPage(appid);

        }

        private async void BtnShareWithUs_OnClicked(object sender, EventArgs e)
        {
            try
            {
                var toAddress = new List<string> {vm.Contacts.CustomerServicesEmail};

                var message = new EmailMessage
                {
                    Subject = $"User Feedback: {App.User.RegistrationNumber}",
                    Body = "",
                    To = toAddress
                };

                // Throws FeatureNotSupportedException where the device has no email support,
                // handled below.
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
                var crash = fbsEx;
                await DisplayAlert("Oops:", "Email is Not supported on this device", "OK");
            }
            catch (Exception exception)
            {
                // Any other failure is shown to the user and also reported to App Center Crashes.
                await DisplayAlert("Unexpected Error:", exception.Message, "OK");
                Crashes.TrackError(exception);
            }
        }
    }
}

/*
 * Shows a page telling the user to upgrade, with the installed version and one button that opens
 * the platform's store listing in the browser. The button label is set by platform in the
 * constructor, then replaced with a shorter uppercase label each time the page appears. Each
 * appearance also logs a page-view analytics event.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using jalvivo.ViewModels;
using Microsoft.AppCenter.Analytics;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpgradeRequiredPage : ContentPage
    {
        public UpgradeRequiredPage()
        {
            InitializeComponent();


            // Version and build are joined by a colon, so version 1.2.0 with build 45 shows as
            // "1.2.0:45".
            lblVersion.Text = $"Currently Installed Version: {AppInfo.VersionString}:{AppInfo.BuildString}";


            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                btnAppStore.Text = "Go To Google Play";
            }
            else
            {
                btnAppStore.Text = "Go To App Store";
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This overwrites the constructor's label on every appearance.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                btnAppStore.Text = "GOOGLE PLAY";
            }
            else
            {
                btnAppStore.Text = "APP STORE";
            }



            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string> {{ "name", "Upgrade Required Page"} });

        }
        private async void btnAppStore_Clicked(object sender, EventArgs e)
        {

            // Every platform other than Android gets the App Store link.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                await Browser.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=uk.co.talvetec.jalvivo"));

            }
            else
            {
                await Browser.OpenAsync(new Uri("https://itunes.apple.com/app/idYOUR_APP_STORE_ID"));
            }

        }
    }
}

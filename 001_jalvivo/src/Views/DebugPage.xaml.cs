/*
 * Provides a diagnostic page that shows the current user's stored fields and the saved API check
 * records, with buttons that force test scenarios. Most buttons write static members on App, such
 * as mockHTTPStatusCode, reviewMade and friendApprovedTime, and their alerts say what should
 * happen next. Other buttons backdate the stored API check dates, rerun push registration, raise a
 * test crash, or zip and share the SQLite database file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;

using Microsoft.AppCenter.Crashes;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using jalvivo.Interfaces;

namespace jalvivo.Views
{
    public partial class DebugPage : ContentPage
    {
        public DebugPage()
        {
            InitializeComponent();
            BindingContext = App.AppViewModel;
            // The page binds to the shared view model, but the branch code label and picker take
            // App.User as their own context so their bindings resolve against the user.
            lblBranchCode.BindingContext = App.User;
            pckBranchCode.BindingContext = App.User;
        }

        /// <summary>
        /// Runs on every appearance, so the user fields and API check list show current values
        /// rather than those at construction.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            txtSurname.Detail = App.User.Surname;
            txtEmail.Detail = App.User.Email;
            txtRegistrationNumber.Detail = App.User.RegistrationNumber;
            txtVerificationCode.Detail = App.User.VerificationCode;
            txtPushToken.Detail = App.User.PushToken;
            txtIsPolicyHolder.Detail = App.User.IsPolicyHolder.ToString();
            txtToken.Detail = App.User.Token.ToString();

            var api = await App.Database.GetAPIChecks();
            lstAPIBuffers.ItemsSource = api;
        }

        void btnPush_Clicked(System.Object sender, System.EventArgs e)
        {
            (App.Current.MainPage as AppShell).AddMessage("This is a test message");
        }

        void btnReg_Clicked(System.Object sender, System.EventArgs e)
        {
            var token = "";

            // The token stays empty when no push token is stored in Properties, and registration
            // is still called with that empty value.
            if (App.Current.Properties.ContainsKey("pushtoken"))
            {
                token = App.Current.Properties["pushtoken"].ToString();
            }

            DependencyService.Get<IFluxPushRegistration>()
                             .registerWithFluxServer(token, App.User.Token);

        }

        void btnCrash_Clicked(System.Object sender, System.EventArgs e)
        {
            Crashes.GenerateTestCrash();
        }

        async void BtnAPI_OnClicked(object sender, EventArgs e)
        {
            var apiCalls = await App.Database.GetAPIChecks();
            foreach (var api in apiCalls)
            {
                // Moves each record 20 days earlier, so a check dated the 25th becomes the 5th,
                // then saves it back.
                api.Date = api.Date.AddDays(-20);
                App.Database.SaveLastAPICheck(api);
            }
        }

        async void BtnSendDB_OnClicked(object sender, EventArgs e)
        {
            var dbOriginalPath = Path.Combine(AppConstants.dbPath, AppConstants.dbName);
            // Ticks give each archive a distinct name, so repeated presses create new zip files
            // beside the database.
            var dbZipPath = Path.Combine(AppConstants.dbPath, $"Flux-{DateTime.Now.Ticks.ToString()}-db.zip");
            // With no database file present the button does nothing.
            if (File.Exists(dbOriginalPath))
            {
                using (var archive = ZipFile.Open(dbZipPath, ZipArchiveMode.Create))
                {
                    // The entry is named database.sqlite inside the archive whatever the file is
                    // called on disk.
                    archive.CreateEntryFromFile(dbOriginalPath, "database.sqlite", CompressionLevel.Optimal);
                }

                var msg = new ShareFileRequest
                {
                    Title = "Development Database",
                    File = new ShareFile(dbZipPath)
                };
                await Share.RequestAsync(msg);
            }
        }

        void BtnShouldUpgrade_OnClicked(object sender, EventArgs e)
        {
            // int.Parse throws FormatException if the constant is not numeric text.
            App.mockHTTPStatusCode = int.Parse(AppConstants.shouldUpgradeHTTPResponse);
            DependencyService.Get<IMessage>().LongAlert("Next API call will trigger code " + AppConstants.shouldUpgradeHTTPResponse);
        }

        void BtnMustUpgrade_OnClicked(object sender, EventArgs e)
        {
            App.mockHTTPStatusCode = int.Parse(AppConstants.mustUpgradeHTTPResponse);
            DependencyService.Get<IMessage>().LongAlert("Next API call will trigger code " + AppConstants.mustUpgradeHTTPResponse);
        }

        void BtnInvalidAccount_OnClicked(object sender, EventArgs e)
        {
            // Gone is HTTP status 410.
            App.mockHTTPStatusCode = (int)HttpStatusCode.Gone;
            DependencyService.Get<IMessage>().LongAlert("Next API call will trigger code " + ((int)HttpStatusCode.Gone).ToString());
        }

        void BtnClearReview_OnClicked(object sender, EventArgs e)
        {
            App.reviewMade = false;
            // Sets the approval time 22 days back and, with reviewMade cleared, the alert expects
            // the review popup on the home page.
            App.friendApprovedTime = DateTime.Now.AddDays(-22);
			DependencyService.Get<IMessage>().LongAlert("Popup should show up on home page");
        }

	}
}

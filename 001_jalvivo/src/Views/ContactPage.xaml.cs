/*
 * Shows contact details from a view model, refreshes opening times every 30 seconds while the page
 * is visible, and lets the user call, email, open the FAQ or open a portal. The constructor binds
 * the view model and sets up a repeating timer. OnAppearing reloads the data, starts the timer and
 * records two analytics events, and OnDisappearing stops the timer. The button handlers read
 * numbers and addresses from the view model's Contacts and send unexpected failures to an alert
 * and to crash tracking.
 */
using System;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using jalvivo.ViewModels;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage : ContentPage
    {
        ContactViewModel vm;
        private Timer timer;

        public ContactPage()
        {
            InitializeComponent();
            vm = new ContactViewModel();
            BindingContext = vm;
            // 30000 ms is 30 seconds, and AutoReset true makes the timer fire repeatedly until it
            // is stopped.
            timer = new Timer(30000);
            timer.AutoReset = true;
            timer.Elapsed += TimerElapsed;
        }

        /// <summary>
        /// No SynchronizingObject is set, so this runs on a thread-pool thread rather than the UI
        /// thread.
        /// </summary>
        void TimerElapsed(object source, ElapsedEventArgs e)
        {
            vm.UpdateOpenTimes();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Data reloads on every appearance, not only the first.
            vm.LoadData();
            timer.Start();
            App.TrackEvent(AppConstants.Pages.contact, "view");
            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string> {
                    {"name", "Contact Page"}
                });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stopping here pauses the refreshes while the page is hidden; the next OnAppearing
            // restarts them.
            timer.Stop();
        }

        async void BtnPhone_OnClicked(object sender, System.EventArgs e)
        {
            try
            {
                // Any sender other than btnPhone dials the renewals number, so one handler serves
                // both phone buttons.
                if (sender == btnPhone)
                {
                    PhoneDialer.Open(vm.Contacts.CustomerServicesNumber);
                }
                else
                {
                    PhoneDialer.Open(vm.Contacts.RenewalsNumber);
                }
            }
            catch (ArgumentNullException ex)
            {
                DisplayAlert("Not Available", "This feature is not available on your phone", "OK");
            }
            catch (FeatureNotSupportedException ex)
            {
                DisplayAlert("Not Available", "This feature is not available on your phone", "OK");
            }
            catch (System.Exception ex)
            {
                await DisplayAlert("Unexpected Error:", ex.Message, "OK");
                Crashes.TrackError(ex);
            }
        }

        async void BtnEmail_OnClicked(object sender, System.EventArgs e)
        {
            try
            {
                List<string> EmailAddress = new List<string>();
                // If the sender matches neither button, the list stays empty and the composer
                // opens with no recipient.
                if (sender == btnEmail)
                {
                    EmailAddress.Add(vm.Contacts.CustomerServicesEmail);
                }
                if (sender == btnRenewalEmail)
                {
                    EmailAddress.Add(vm.Contacts.RenewalsEmail);
                }
                // A registration number of "AB12" gives the subject "Reg: AB12".
                EmailMessage message = new EmailMessage
                {
                    Subject = "Reg: " + App.User.RegistrationNumber,
                    Body = "",
                    To = EmailAddress
                };
                await Email.ComposeAsync(message);

            }
            catch (FeatureNotSupportedException fbsEx)
            {
                _ = fbsEx;
                await DisplayAlert("Oops:", "Email is Not supported on this device", "OK");
            }
            catch(Exception ex)
            {
                await DisplayAlert("Unexpected Error:", ex.Message, "OK");
                Crashes.TrackError(ex);
            }
        }

        void BtnFAQ_OnClicked(object sender, System.EventArgs e)
        {
            // This pushes onto the navigation stack of the application's main page, not this
            // page's own Navigation.
            Application.Current.MainPage.Navigation.PushAsync(new FAQCategoryList());
        }

        async void btnPortal_onclicked(object sender, System.EventArgs e)
        {
            try
            {
                await Browser.OpenAsync(vm.PortalAddress, BrowserLaunchMode.SystemPreferred);
            }
            catch (System.Exception ex)
            {
                // Here the failure is only logged, and the user sees no alert.
                Crashes.TrackError(ex);
            }
        }
    }
}

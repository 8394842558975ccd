/*
 * Runs a two-step account registration screen. Surname, vehicle registration and email are checked
 * locally and sent to AuthService.Register, then a verification code is sent to RegisterFinal. The
 * page owns its view model, whose User holds every form value and whose IsBusy is raised around
 * each service call. A failed call shows the no-connection element when the response code is "1"
 * and the invalid-user element otherwise. A completed registration loads terms and contacts
 * through App.AppViewModel before Shell navigation, and logout or start-again reset the session
 * through AuthService.Logout.
 */
using jalvivo.Interfaces;
using jalvivo.Services;
using jalvivo.Views.Popups;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using jalvivo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : ContentPage
    {
        /// <summary>
        /// Both fields are created per page instance, and the view model also becomes the binding
        /// context, so handlers read the entries' values from vm.User rather than from the
        /// controls.
        /// </summary>
        AuthService authService = new AuthService();
        AccountViewModel vm = new AccountViewModel();
        public AccountPage()
        {
            try
            {
                InitializeComponent();
                BindingContext = vm;
            }
            catch (Exception e)
            {
                // If InitializeComponent throws, the binding context is never set; the error is
                // only reported, so construction still succeeds.
                Crashes.TrackError(e);

            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so each return to the page logs another view to both
            // App.TrackEvent and App Center.
            App.TrackEvent(AppConstants.Pages.account, "view");
            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string> { { "name", "AccountPage" } });
        }

        private bool isFormValid()
        {
            if (string.IsNullOrEmpty(vm.User.Surname))
            {
                DependencyService.Get<IMessage>().ShortAlert("Surname is required.");
                return false;
            }
            if (string.IsNullOrEmpty(vm.User.RegistrationNumber))
            {
                DependencyService.Get<IMessage>().ShortAlert("Vehicle Registration is required.");
                return false;
            }

            if (string.IsNullOrEmpty(vm.User.Email))
            {
                DependencyService.Get<IMessage>().ShortAlert("Email is required.");
                return false;
            }

            else if (!Regex.IsMatch(vm.User.Email.Trim().ToLower(), "^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$"))
            {
                DependencyService.Get<IMessage>().ShortAlert("Email address not valid.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Being async void, any exception not caught here would escape to the UI thread, so the
        /// catch also clears IsBusy. An invalid form changes nothing on screen except the alert.
        /// </summary>
        private async void RegisterBtnClicked(object sender, EventArgs e)
        {
            try
            {
                if (isFormValid())
                {
                    vm.IsBusy = true;

                    (bool registrationStarted, APIResponse response) = await authService.Register(vm.User.Surname.Trim(),
                        vm.User.Email.Trim(), vm.User.RegistrationNumber.Trim(),
                        vm.User.IsPolicyHolder);
                    // A started registration hides both error elements.
                    if (registrationStarted)
                    {
                        Analytics.TrackEvent("Registration Started");
                        invalidUser.IsVisible = false;
                        noConnection.IsVisible = false;
                    }
                    else
                    {
                        // A response code of "1" is handled as having no internet access; any
                        // other failure code is handled as the entered details not being found.
                        if (response.ResponseCode == "1")
                        {
                            Analytics.TrackEvent("No internet access");
                            invalidUser.IsVisible = false;
                            noConnection.IsVisible = true;
                        }
                        else
                        {
                            Analytics.TrackEvent("Wrong info Entered - not found");
                            invalidUser.IsVisible = true;
                            noConnection.IsVisible = false;
                        }
                    }

                    vm.IsBusy = false;
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
                App.ShowAlert($"Error registering: {exception.Message}");
                vm.IsBusy = false;
            }
        }

        /// <summary>
        /// With an empty code, IsBusy is raised and cleared with no call made.
        /// </summary>
        private async void ConfirmBtnClicked(object sender, EventArgs e)
        {
            vm.IsBusy = true;
            if (!string.IsNullOrEmpty(vm.User.VerificationCode))
            {
                (bool registrationComplete, APIResponse response) = await authService.RegisterFinal(vm.User.VerificationCode.Trim());
                if (registrationComplete)
                {
                    Analytics.TrackEvent("Registered");
                    // LoadMessages is not awaited, while terms and contacts are awaited so they
                    // are loaded before the page moves to the "terms" route.
                    App.AppViewModel.LoadMessages();
                    await App.AppViewModel.LoadTerms();
                    await App.AppViewModel.LoadContacts();
                    await Shell.Current.GoToAsync("terms");
                    invalidUser.IsVisible = false;
                    noConnection.IsVisible = false;
                }
                else
                {
                    if (response.ResponseCode == "1")
                    {
                        Analytics.TrackEvent("No internet access");
                        invalidUser.IsVisible = false;
                        noConnection.IsVisible = true;
                    }
                    else
                    {
                        invalidUser.IsVisible = true;
                        noConnection.IsVisible = false;
                    }

                }
            }

            vm.IsBusy = false;
        }

        /// <summary>
        /// Navigation to "//welcome" is an absolute Shell route, which replaces the current
        /// navigation stack. IsBusy is cleared only after that navigation finishes.
        /// </summary>
        private async void LogoutBtnClicked(object sender, EventArgs e)
        {
            vm.IsBusy = true;
            await authService.Logout(true, true);
            Analytics.TrackEvent("Logout");
            await Shell.Current.GoToAsync("//welcome");
            vm.IsBusy = false;
        }

        /// <summary>
        /// Null text returns early and leaves the label as it was. An empty string fails the same
        /// pattern used by isFormValid, so the label shows.
        /// </summary>
        private void onEmailChanged(object sender, TextChangedEventArgs e)
        {
            if (((Entry)sender).Text == null) return;
            if (!Regex.IsMatch(((Entry) sender).Text.Trim().ToLower(), "^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$"))
            {
                lblInvalidEmail.IsVisible = true;
                return;
            }

            lblInvalidEmail.IsVisible = false;

        }

        /// <summary>
        /// Setting Text raises TextChanged again, and the second pass stops because upper-casing
        /// already upper-case text leaves the value unchanged.
        /// </summary>
        private void onRegChanged(object sender, TextChangedEventArgs e)
        {
            if (((Entry)sender).Text != null)
                ((Entry)sender).Text = ((Entry)sender).Text.ToUpper();
        }

        /// <summary>
        /// Lower-cases the verification code; the repeated TextChanged stops the same way as for
        /// the registration entry.
        /// </summary>
        private void onCodeChanged(object sender, TextChangedEventArgs e)
        {
            if (((Entry)sender).Text != null)
                ((Entry)sender).Text = ((Entry)sender).Text.ToLower();
        }


        private void BtnStartAgain_OnClicked(object sender, EventArgs e)
        {
            vm.IsBusy = true;
            // Logout is not awaited, so the view model is rebound to App.User straight away.
            authService.Logout(false, true);
            vm.User = App.User;
            vm.IsBusy = false;
        }

        /// <summary>
        /// Enter on the surname or registration entry moves focus forward only when the next field
        /// is still empty.
        /// </summary>
        private async void OnEnterPressed(object sender, EventArgs e)
        {
            if (sender == txtSurname && string.IsNullOrEmpty(vm.User.RegistrationNumber))
            {
                txtReg.Focus();
            }

            if (sender == txtReg && string.IsNullOrEmpty(vm.User.Email))
            {
                txtEmail.Focus();
            }

            // The code is submitted only if the first-step fields still pass isFormValid, so a
            // cleared surname blocks confirmation from the keyboard.
            if (sender == txtVerificationCode && isFormValid())
            {
                vm.IsBusy = true;
                if (!string.IsNullOrEmpty(vm.User.VerificationCode))
                {
                    vm.IsBusy = true;
                    (bool registrationComplete, APIResponse response) =
                        await authService.RegisterFinal(vm.User.VerificationCode.Trim());

                    vm.IsBusy = false;
                    if (registrationComplete)
                    {
                        // Unlike the Confirm button, this path does not load messages.
                        bool userTermsStatus = await App.AppViewModel.LoadTerms();
                        await App.AppViewModel.LoadContacts();
                        Analytics.TrackEvent("Registered");
                        // The bool returned by LoadTerms picks the route: true goes to "terms",
                        // false goes to "//welcome".
                        if (userTermsStatus)
                        {
                            await Shell.Current.GoToAsync("terms");
                        }
                        else
                        {
                            await Shell.Current.GoToAsync("//welcome");
                        }


                       
                        invalidUser.IsVisible = false;
                    }
                    else
                    {
                        // A response code of "1" means no connection, as on the Confirm button.
                        invalidUser.IsVisible = response.ResponseCode != "1";
                        noConnection.IsVisible = response.ResponseCode == "1";
                    }
                }

                vm.IsBusy = false;

            }
        }

        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// The user's status selects the popup variant: "registrationstarted" opens the FAQ in its
        /// "registrationStarted" mode, and any other status opens it in "register" mode.
        /// </summary>
        private async void BtnFAQ_OnClicked(object sender, EventArgs e)
        {
            if (App.User.Status == "registrationstarted")
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(
                    new RegisterFAQ("registrationStarted"));
            }
            else
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(
                    new RegisterFAQ("register"));
            }


        }
    }
}

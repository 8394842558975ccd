/*
 * Page for registering a referred friend's name and UK mobile number, and for removing or texting
 * an existing one; it works on the NewFriend held by the ReferViewModel passed in. The mobile
 * entry is prefilled with "07" on focus, and text-change handling turns pasted input into a normal
 * number and toggles the invalid-number label. Registering validates the form first, asks the user
 * to confirm they have the friend's permission, then calls AddFriend and returns to the refer
 * route on success.
 */
using jalvivo.Annotations;
using jalvivo.Converters;
using jalvivo.Helpers;
using jalvivo.ViewModels;
using jalvivo.Views.Controls;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferAddFriendPage : ContentPage
    {
        private ReferViewModel vm;

        public ReferAddFriendPage([CanBeNull] ReferViewModel referViewModel)
        {
            // Errors during setup are sent to App Center and not rethrown, so the page still
            // opens; if InitializeComponent throws, vm is never assigned.
            try
            {
                InitializeComponent();
                vm = referViewModel;
                BindingContext = vm;

                _ = vm.State == "newfriend";

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private async void btnRegister_Clicked(object sender, EventArgs e)
        {
            // The page's IsBusy and vm.IsBusy are set separately: the page flag covers the whole
            // handler, while the view model flag covers only the AddFriend call.
            IsBusy = true;
            if (isFormValid())
            {
                if (await DisplayAlert("Check:", "Do you have your friend's permission to register their interest in JalviVo Insurance?", "Yes", "No"))
                {
                    vm.IsBusy = true;

                    var response = await vm.AddFriend();

                    vm.IsBusy = false;

                    if (response.IsSuccessful)
                    {
                        await DisplayAlert("Congratulations:", $"{vm.NewFriend.FirstName.Trim()}'s details have been registered.  They will receive an SMS to confirm they are happy to be referred by you.", "OK");
                        Shell.Current.GoToAsync("//refer");
                    }
                    else
                    {
                        // Double quotes are stripped from the server message before it is shown.
                        var message = response.Message.Replace("\"", "");
                        await DisplayAlert("Invalid Entry:", message, "Try Again");
                    }
                }
                else
                {
                    // Answering No swaps in a blank Friend, which clears the bound form fields.
                    vm.NewFriend = new Models.Friend();
                }
            }

            IsBusy = false;
        }

        private async void btnContactsClicked(object sender, EventArgs e)
        {
            IsBusy = true;

            IsBusy = false;
        }

        private async void Entry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;

            if (String.IsNullOrEmpty(e.NewTextValue))
            {
                return;
            }

            // By default the whole new text counts as input; when text only grew, just the
            // appended part is kept, so old "07" and new "07abc" give "abc".
            var enteredNum = e.NewTextValue;

            if (!String.IsNullOrEmpty(e.OldTextValue))
            {
                if (e.OldTextValue.Length < e.NewTextValue.Length)
                {
                    enteredNum = e.NewTextValue.Remove(0, e.OldTextValue.Length);
                }
            }

            // More than one character arriving in one change, such as a paste, is converted; a
            // single typed key is left as it is.
            if (enteredNum.Length > 1 && enteredNum != entry.Text)
            {
                // Unsubscribing stops the assignment below from raising this handler again while
                // it is still running.
                entry.TextChanged -= Entry_OnTextChanged;
                var converterdNumber = MobileNumberHelpers.ConvertPastedNumberToNormal(enteredNum);
                // The converted number replaces the whole text only if it validates, so a bad
                // paste stays visible as typed.
                if(vm.IsMobileNumberValid(converterdNumber))
                    entry.Text = converterdNumber;
                entry.TextChanged += Entry_OnTextChanged;
            }

            
            if (vm.IsMobileNumberValid(((Entry)sender).Text))
            {
                lblInvalidMobile.IsVisible = false;
            }
            else
            {
                lblInvalidMobile.IsVisible = true;
            }
    }

        private async void btnDelete_OnClicked(object sender, EventArgs e)
        {
            var friend = vm.NewFriend;

            if (await DisplayAlert("Are you sure?", $"Do you want to remove {friend.FirstName.Trim()} {friend.Surname.Trim()}?", "Yes", "No"))
            {
                var isRemoved = await vm.RemoveFriend(friend);
                if (!isRemoved)
                {
                    await DisplayAlert("Error", "There was a problem removing your friend.", "OK");
                }

                // The page is popped whether or not the removal worked; a failure only adds an
                // error alert first.
                await Navigation.PopAsync();
            }
        }

        private async void btnText_OnClicked(object sender, EventArgs e)
        {
            var friend = vm.NewFriend;

            string message = $"I have referred you to JalviVo.  They should be contacting you soon.";

            try
            {
                await Sms.ComposeAsync(new SmsMessage(message, friend.MobileNumber));
            }
            catch (FeatureNotSupportedException ex)
            {
                // Devices without SMS support get an alert; any other failure is reported to App
                // Center.
                DisplayAlert("Not Available", "This feature is not available on your phone", "OK");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        private void MobileNumberFocused(object sender, FocusEventArgs e)
        {
            // Prefilling "07" means typing or pasting after it is seen by Entry_OnTextChanged as
            // an appended part.
            if(String.IsNullOrEmpty(vm.NewFriend.MobileNumber))
                ((Entry)sender).Text = "07";
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows one short alert:
        /// surname present, first name present, first name pattern, surname pattern, mobile
        /// present, mobile valid.
        /// </summary>
        private bool isFormValid()
        {
            if (String.IsNullOrEmpty(vm.NewFriend.Surname))
            {
                DependencyService.Get<Interfaces.IMessage>().ShortAlert("Surname is required.");
                return false;
            }
            if (String.IsNullOrEmpty(vm.NewFriend.FirstName))
            {
                DependencyService.Get<Interfaces.IMessage>().ShortAlert("First name is required.");
                return false;
            }
            // The pattern needs at least three characters, one allowed start character followed by
            // two or more that are not digits or listed symbols, so "Al" fails and "Ann" passes.
            if (!Regex.IsMatch(vm.NewFriend.FirstName, "^[\\w'\\-,.][^0-9_!¡?÷?¿/\\\\+=@#$%ˆ&*(){}|~<>;:[\\]]{2,}$"))
            {
                DependencyService.Get<Interfaces.IMessage>().ShortAlert("First name is not valid.");
                return false;
            }

            if (!Regex.IsMatch(vm.NewFriend.Surname, "^[\\w'\\-,.][^0-9_!¡?÷?¿/\\\\+=@#$%ˆ&*(){}|~<>;:[\\]]{2,}$"))
            {
                DependencyService.Get<Interfaces.IMessage>().ShortAlert("Surname is not valid.");
                return false;
            }

            if (String.IsNullOrEmpty(vm.NewFriend.MobileNumber))
            {
                DependencyService.Get<Interfaces.IMessage>().ShortAlert("Mobile Number is required.");
                return false;
            }

            if (!vm.IsMobileNumberValid(vm.NewFriend.MobileNumber))
            {
                DependencyService.Get<Interfaces.IMessage>().ShortAlert("Not a UK mobile number.");
                return false;
            }

            return true;
        }

        private void Entry_OnCompleted(object sender, EventArgs e)
        {
            var entry = sender as Entry;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // An analytics event is logged each time the page appears, not only on first load.
            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string>()
            {
                { "name", "Add Friend Page" }
            });
        }
    }
}

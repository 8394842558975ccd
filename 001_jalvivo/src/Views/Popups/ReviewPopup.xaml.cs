/*
 * Popup page that asks the user to rate the app. The like button opens the platform's store review
 * page and records that a review was made. Any other sender on that handler starts a feedback
 * email to the customer service address from a contact view model. The view model loads its data
 * in the constructor, so the feedback path depends on that load.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System.Collections.Generic;
using jalvivo.ViewModels;
using jalvivo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.StoreReview;
using Microsoft.AppCenter.Crashes;

namespace jalvivo.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewPopup : PopupPage
    {
        /// <summary>
        /// Supplies the customer service email address for feedback, filled by LoadData in the
        /// constructor.
        /// </summary>
        private ContactViewModel vm = new ContactViewModel();
        public ReviewPopup()
        {
            try
            {
                InitializeComponent();
                vm.LoadData();
            }
            catch (Exception ex)
            {

            }
        }

        private async void BtnLike_OnClicked(object sender, EventArgs e)
        {
            // One handler serves both choices; any sender other than btnLike takes the feedback
            // email path.
            if (sender == btnLike)
            {
                String app;
                // Android gets its package name, and every other platform gets the Apple app id.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    app = "YOUR_ANDROID_PACKAGE_NAME";
                }
                else
                {
                    app = "YOUR_APPLE_APP_ID";
                }
                App.reviewMade = true;
                CrossStoreReview.Current.OpenStoreReviewPage(app);
                await Navigation.PopPopupAsync();
            }
            else
            {
                try
                {
                    // The recipient list holds only the address loaded by the view model, and the
                    // subject embeds the current user's registration number.
                    var toStr = new List<string> { vm.Contacts.CustomerServicesEmail };
                    var message = new EmailMessage
                    {
                        Subject = $"User Feedback: {App.User.RegistrationNumber}",
                        Body = "",
                        To = toStr
                    };
                    await Email.ComposeAsync(message);
                }
                catch (FeatureNotSupportedException fbsEx)
                {
                    // Email is not supported on this device
                    await DisplayAlert("Oops:", "Email is Not supported on this device", "OK");
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Unexpected Error:", ex.Message, "OK");
                    Crashes.TrackError(ex);
                }
                // Closes the popup after the compose attempt, whether it succeeded, was
                // unsupported or threw.
                await Navigation.PopPopupAsync();
            }
        }

        /// <summary>
        /// Dismisses the popup with no other action.
        /// </summary>
        async void Button_OnClicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }
    }
}

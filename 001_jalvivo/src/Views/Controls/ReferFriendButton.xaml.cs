/*
 * Binds to a Friend and offers two actions: composing a fixed referral SMS to the friend's mobile
 * number, or, after a Yes/No prompt, asking the parent's ReferViewModel to remove the friend and
 * reloading its data.
 */
using System;
using jalvivo.Models;
using jalvivo.ViewModels;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferFriendButton : ContentView
    {
        /// <summary>
        /// The slot (0 to 2) this button shows on the referral page.
        /// </summary>
        public int FriendIndex { get; set; }

        public ReferFriendButton()
        {
            InitializeComponent();
        }

        private async void BtnText_OnClicked(object sender, EventArgs e)
        {
            var friend = BindingContext as Friend; 
            string message = "I have referred you to JalviVo.  They should be contacting you soon."; 
            try 
            { 
                // Opens the platform SMS composer with the text filled in; the user still sends
                // it.
                await Sms.ComposeAsync(new SmsMessage(message, friend.MobileNumber)); 
            } 
            catch (FeatureNotSupportedException) 
            { 
                Application.Current.MainPage.DisplayAlert("Not Available",
                    "This feature is not available on your phone", "OK"); 
            } 
            catch (Exception ex) 
            { 
                // Other failures go to App Center rather than escaping the async void handler.
                Crashes.TrackError(ex); 
            } 
        }

        private async void BtnDelete_OnClicked(object sender, EventArgs e)
        {
            var friend = BindingContext as Friend;
            // Removal goes through the view model bound on the direct parent view.
            var vm = Parent.BindingContext as ReferViewModel;
            
            if (await Application.Current.MainPage.DisplayAlert("Are you sure?",
                $"Do you want to remove {friend.FirstName} {friend.Surname}?", "Yes", "No"))
            {
                if (await vm.RemoveFriend(friend) == false)
                {
                    await Application.Current.MainPage.DisplayAlert("Error",
                        "There was a problem removing your friend.", "OK");
                }
                else
                {
                    // Reloads only after a successful removal; a false result shows the error
                    // instead.
                    vm.LoadData(true);
                }
            }
        }
    }
}

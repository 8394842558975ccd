/*
 * Code-behind for a refer-a-friend screen that creates one ReferViewModel, binds the page to it
 * and hands that same instance to every page it pushes. Taps on three friend frames open the add
 * or edit page, taps on three summary frames open a list of friends with that status, and the Go
 * button goes to the terms page first when a signature is required. Data is reloaded each time the
 * page appears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using jalvivo.Models;
using jalvivo.Services;
using jalvivo.ViewModels;
using jalvivo.Views.Controls;

namespace jalvivo.Views
{
    [XamlFilePath("Views/ReferPage.xaml")]
    public partial class ReferPage : ContentPage
    {
        /// <summary>
        /// Created with the page and kept for its lifetime, so pushed pages and this page share one
        /// view model.
        /// </summary>
        ReferViewModel vm = new ReferViewModel();

        public ReferPage()
        {
            try
            {
                InitializeComponent();

                BindingContext = vm;

                var tapGestureRecognizer = new TapGestureRecognizer();
                // One recognizer serves all three frames, so the handler tells them apart through
                // its sender.
                tapGestureRecognizer.Tapped += ExecuteReferCommand;

                frmOne.GestureRecognizers.Add(tapGestureRecognizer);
                frmTwo.GestureRecognizers.Add(tapGestureRecognizer);
                frmThree.GestureRecognizers.Add(tapGestureRecognizer);

                var tapSummaryGestureRecognizer = new TapGestureRecognizer();
                tapSummaryGestureRecognizer.Tapped += ExecuteReferSummaryCommand;

                frmAccepted.GestureRecognizers.Add(tapSummaryGestureRecognizer);
                frmComplete.GestureRecognizers.Add(tapSummaryGestureRecognizer);
                frmPending.GestureRecognizers.Add(tapSummaryGestureRecognizer);
            }
            catch (Exception ex)
            {
                // Exceptions from building the page are reported to App Center and not rethrown.
                Crashes.TrackError(ex);
            }
        }

        private async void ExecuteReferSummaryCommand(object sender, System.EventArgs e)
        {
            // The three checks are independent, but the sender matches at most one frame. A zero
            // count leaves the tap with no effect.
            if (sender == frmAccepted && vm.FriendsAccepted > 0)
            {
                await Navigation.PushAsync(new ReferFriendList(vm.FriendsAcceptedList, "Friends who have accepted your referral."));
            }

            if (sender == frmComplete && vm.FriendsCompleted > 0)
            {
                await Navigation.PushAsync(new ReferFriendList(vm.FriendsCompletedList, "Friends who have joined JalviVo."));
            }

            if (sender == frmPending && vm.FriendsPending > 0)
            {
                await Navigation.PushAsync(new ReferFriendList(vm.FriendsPendingList, "Friends waiting to accept your referral."));
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                // Runs on every appearance, including a return from a page pushed here.
                vm.LoadData(true);
                base.OnAppearing();
                App.TrackEvent(AppConstants.Pages.raf, "view");
                Analytics.TrackEvent("Page Viewed", new Dictionary<string, string> { { "name", "Refer a Friend Page" } });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        async void BtnGo_OnClicked(object sender, EventArgs e)
        {
            vm.NewFriend = new Friend();
            vm.State = "newfriend";

            // Example: with RAFTermsSignatureRequired true, the terms page is pushed instead of
            // the add page.
            if (vm.RAFTermsSignatureRequired)
            {
                await Navigation.PushAsync(new ReferTermsPage(vm));
            }
            else
            {
                await Navigation.PushAsync(new ReferAddFriendPage(vm));
            }
        }

        async void ExecuteReferCommand(object sender, EventArgs args)
        {
            ReferFriendButton thisFrame;
            thisFrame = sender as ReferFriendButton;

            _ = thisFrame.FadeTo(0.5);

            Friend f = thisFrame.BindingContext as Friend;

            // A null Surname marks the bound Friend as a placeholder add button rather than a
            // saved friend.
            if (f.Surname == null) // this is a button - new friend
            {
                vm.NewFriend = new Friend();
                vm.State = "newfriend";

                await Navigation.PushAsync(new ReferAddFriendPage(vm));

            }
            else // edit record
            {
                // The bound Friend object itself is passed on, not a new one.
                vm.NewFriend = f;
                vm.State = "editfriend";

                await Navigation.PushAsync(new ReferAddFriendPage(vm));
            }

            _ = thisFrame.FadeTo(1);
        }
    }

}

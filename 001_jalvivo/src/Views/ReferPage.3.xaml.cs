using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using jalvivo.ViewModels;
using jalvivo.Views.Controls;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.CommunityToolkit.UI.Views;

namespace jalvivo.Views
{
    public partial class ReferPage : ContentPage
    {
        ReferViewModel vm = null;

        public ReferPage(ReferViewModel importedVM)
        {
            try
            {
                vm = importedVM;
                BindingContext = vm;
                InitializeComponent();
                // Slot indexes 0 to 2 are set after InitializeComponent, since the controls exist
                // only once the XAML has loaded.
                frmOne.FriendIndex = 0;
                frmTwo.FriendIndex = 1;
                frmThree.FriendIndex = 2;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        public async void ButtonClicked(ReferFriendButton sender, EventArgs e)
        {
            try
            {
                // Taps are ignored while the view model is busy, so a second tap during work
                // pushes no extra page.
                if (!vm.IsBusy)
                {
                    // Set before any navigation so the next page can read which slot was tapped.
                    vm.SelectedFriend = sender.FriendIndex;
                    if (sender.State == ReferFriendButton.States.HasUser)
                    {
                        // A slot that claims a user but has no model does nothing rather than open
                        // an empty detail page.
                        if (sender.model != null)
                        {
                            Navigation.PushAsync(new ReferFriendDetailPage(vm, sender.model));
                        }
                    }
                    else if (sender.State == ReferFriendButton.States.NoUser)
                    {
                        // Only the three reward types need signed terms; any other type goes
                        // straight to the add-friend form.
                        if (vm.NextAddFriendType == ReferType.Reward || vm.NextAddFriendType == ReferType.Reward2 || vm.NextAddFriendType == ReferType.Reward3)
                        {
                            // Terms count as accepted only when the log holds this exact name with
                            // the current version as text; a log entry for an older version sends
                            // the user back to the terms page.
                            if (App.AppViewModel.User.SignatureLog.Any(p => p.Key == vm.RAFTermsName && p.Value == vm.RAFTermsVersion.ToString()))
                            {
                                Navigation.PushAsync(new ReferAddFriendPage(vm));
                            }
                            else
                            {
                                Navigation.PushAsync(new ReferTermsPage(vm));
                            }
                        }
                        else
                        {
                            Navigation.PushAsync(new ReferAddFriendPage(vm));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}

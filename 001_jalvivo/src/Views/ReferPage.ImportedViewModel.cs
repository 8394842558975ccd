/*
 * Builds the referral page around a view model supplied by the caller and numbers its three friend
 * forms 0, 1 and 2.
 */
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
        public ReferPage(ReferViewModel importedVM)
        {
            try
            {
                vm = importedVM;
                // The binding context is set before InitializeComponent, so bindings created from
                // the XAML resolve against the view model at once.
                BindingContext = vm;
                InitializeComponent();
                frmOne.FriendIndex = 0;
                frmTwo.FriendIndex = 1;
                frmThree.FriendIndex = 2;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}

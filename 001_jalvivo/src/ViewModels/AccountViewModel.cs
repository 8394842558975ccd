/*
 * Exposes the app-wide user to a bindable view model and, when it is built, marks a user with no
 * status as a new policy holder.
 */
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using jalvivo.Models;
using Plugin.StoreReview;
using Xamarin.Essentials;
using jalvivo.Services;
using Xamarin.Forms.Xaml;
using jalvivo.Helpers;
using Microsoft.AppCenter.Crashes;

namespace jalvivo.ViewModels
{
    public class AccountViewModel : BaseViewModel
    {
        private User user;

        public User User
        {
            get { return this.user; }
            set { SetProperty(ref this.user, value); }
        }



        public AccountViewModel()
        {
            LoadData();
        }

        private async void LoadData()
        {
            User = App.User;
            // Because User refers to the same object as App.User, these defaults also change
            // App.User.
            if (User.Status == null)
            {
                User.Status = "new";
                User.IsPolicyHolder = true;
            }
        }
    }
}

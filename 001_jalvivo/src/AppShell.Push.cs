/*
 * Push helpers for the shell. RequestPushToken asks for a token through MessagingCenter while no
 * "tokenreceived" property exists. ResetBadge clears the stored badge count and, only if it was
 * above zero, sets the platform badge to the view model's message count.
 */
using jalvivo.Interfaces;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace jalvivo
{
    public partial class AppShell
    {
        void RequestPushToken()
        {
            //existing users with no push token
            if (!Application.Current.Properties.ContainsKey("tokenreceived"))
            {
                MessagingCenter.Send(this, "getToken");
            }
        }

        async Task ResetBadge()
        {
            Preferences.Set("PreviousMessagePreLogon", "");
            //reset badge
            int previous = Preferences.Get("MessageBadgeCount", 0);
            Preferences.Set("MessageBadgeCount", 0);
            var count = App.AppViewModel.MessageCount;
            if (previous > 0)
            {
                await DependencyService.Get<IFluxPushRegistration>().SetBadgeCount(count);
            }
        }
    }
}

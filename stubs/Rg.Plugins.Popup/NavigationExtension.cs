// Stand-in for Rg.Plugins.Popup (not served here): a popup is pushed on the modal stack of the
// navigation it is called on. Closing pops the newest popup still shown from the navigation that
// showed it, whichever navigation PopPopupAsync is called on, since a popup's own Navigation may
// not be linked to the one that pushed it.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        static readonly List<(INavigation Navigation, PopupPage Page)> shown = new List<(INavigation, PopupPage)>();

        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            lock (shown)
            {
                shown.Add((navigation, page));
            }
            return navigation.PushModalAsync(page, animate);
        }

        public static async Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            INavigation from = navigation;
            lock (shown)
            {
                shown.RemoveAll(p => !p.Navigation.ModalStack.Contains(p.Page));
                if (shown.Count > 0)
                {
                    from = shown.Last().Navigation;
                    shown.RemoveAt(shown.Count - 1);
                }
            }
            await from.PopModalAsync(animate);
        }
    }
}

// Stand-in for Rg.Plugins.Popup (not served here): a popup is an ordinary ContentPage that
// NavigationExtension shows as a modal page.
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// Kept as set by the XAML; nothing is animated here.
        /// </summary>
        public ScaleAnimation Animation { get; set; }
    }
}

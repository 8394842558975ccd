/*
 * Loads a local HTML map page into the web view and, once each navigation completes, calls its
 * addMarker script with the view model's coordinates; script errors go to App Center. Lock button
 * clicks set the view model's IsLocked flag.
 */
using System;
using System.IO;
using jalvivo.Interfaces;
using jalvivo.ViewModels;
using Xamarin.Forms;

namespace jalvivo.Views
{
    public partial class CarLocationPage : ContentPage
    {
        readonly CarLocationViewModel vm = new CarLocationViewModel();

        public CarLocationPage()
        {
            InitializeComponent();

            var pageSource = Path.Combine(DependencyService.Get<IBaseUrl>().Get(), "mapPage.html");
            webView.Source = pageSource;
            // The script is called on Navigated so the page's addMarker function exists by then.
            webView.Navigated += WebView_Navigated;

            BindingContext = vm;
        }

        void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            LoadMaps();
        }

        // Method that calls the JS populated inside the webview in the HTML file itself
        async void LoadMaps()
        {
            try
            {
                if (webView != null)
                {
                    // Latitude 20.5 and longitude -103.3 give addMarker(20.5,-103.3).
                    await webView.EvaluateJavaScriptAsync("addMarker(" + vm.Latitude + "," + vm.longitude + ")");
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        void BtnLock_OnClicked(object sender, EventArgs e)
        {
            // Any sender other than btnLock unlocks.
            if (sender == btnLock)
            {
                vm.IsLocked = true;
                return;
            }

            vm.IsLocked = false;
        }

        void BtnRefresh_OnClicked(object sender, EventArgs e)
        {
        }
    }
}

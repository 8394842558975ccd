/*
 * Shows the referral terms as HTML taken from the shared view model and logs each appearance to
 * App Center Analytics. Accepting sends the terms name and version to the app-wide view model, and
 * the add-friend page opens with the same view model only if signing succeeds. Links followed
 * inside the terms open in the system browser.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using jalvivo.ViewModels;
using jalvivo.Resources;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferTermsPage : ContentPage
    {
        private string filePathUrl = "";
        ReferViewModel vm;

        public ReferTermsPage(ReferViewModel importedVM)
        {
            try
            {
                vm = importedVM;
                InitializeComponent();
                BindingContext = vm;

                webView.Source = new HtmlWebViewSource
                {
                    Html = vm.RAFTermsHTML
                };

                webView.Navigating += WebView_OnNavigating;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var attributes = new Dictionary<string, string>
            {
                {"name", "Referral Terms Page"}
            };
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Page Viewed", attributes);
        }

        async void btnAccept_Clicked(System.Object sender, System.EventArgs e)
        {
            // The add-friend form opens only once the server has taken the signature.
            if (await App.AppViewModel.SignTerms(vm.RAFTermsName, vm.RAFTermsVersion))
                await Navigation.PushAsync(new ReferAddFriendPage(vm));
        }

        async void WebView_OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // A URL that contains "file:" anywhere stays in the web view, while an https link is
            // cancelled here and opened externally.
            if (!e.Url.ToString().Contains("file:"))
            {
                try
                {
                    // Cancel is set before the await because this async void handler hands control
                    // back to the web view at its first await, and a flag set after that would be
                    // read too late.
                    e.Cancel = true;
                    await Browser.OpenAsync(e.Url);
                }
                catch (Exception ex)
                {
                    e.Cancel = true;
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            }
        }
    }
}

/*
 * Shows the app's terms as HTML in a web view and lets the user accept them. On appearing, it sets
 * whether the signature section is shown from the user's status and the terms' signature flag,
 * then records page-view analytics. Accepting signs the current terms name and version through the
 * shared view model. Where signing succeeds, a user already "ready" is sent to the welcome route,
 * and any other user is marked "ready", saved and the shell refreshed.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using jalvivo.Interfaces;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsPage : ContentPage
    {
        private string route = "";
        public TermsPage()
        {
            try
            {
                InitializeComponent();
                DependencyService.Get<IBaseUrl>().Get();
                // Bindings in the page read the app-wide view model, so they share state with
                // other pages.
                BindingContext = App.AppViewModel;
                var html = new HtmlWebViewSource();
                html.Html = App.AppViewModel.Terms.AppTermsHtml;
                webView.Source = html;
                webView.EvaluateJavaScriptAsync("var meta = document.createElement('meta');meta.content='width=device-width,initial-scale=1.0,minimum-scale=0.5,maximum-scale=2.0';meta.name='viewport';document.getElementsByTagName('head')[0].appendChild(meta);");
            }
            catch (Exception ex)
            {
                // Any setup failure, including InitializeComponent, is reported to App Center and
                // then ignored.
                Crashes.TrackError(ex);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // With no terms loaded, the signature section keeps its XAML defaults.
            if (App.AppViewModel.Terms != null)
            {
                if (App.User.Status == "ready")
                {
                    SignatureSection.IsVisible = false;
                    SignatureSection.IsEnabled = false;
                }
                else if (App.User.Status == "verified")
                {
                    SignatureSection.IsVisible = true;
                    SignatureSection.IsEnabled = true;
                }
                // Checked after the status rules so it wins: a "ready" user still sees the section
                // when the terms require a signature.
                if (App.AppViewModel.Terms.AppTermsSignatureRequired)
                {
                    SignatureSection.IsVisible = true;
                    SignatureSection.IsEnabled = true;
                }
            }
            App.TrackEvent(AppConstants.Pages.terms, "view");
            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string> {
                {"name", "Terms Page" }
            });
        }

        private async void btnAccept_Clicked(object sender, EventArgs e)
        {
            // When signing returns false, the handler does nothing further.
            if(await App.AppViewModel.SignTerms(App.AppViewModel.Terms.TermsName, App.AppViewModel.Terms.Version))
            {
                App.AppViewModel.IsBusy = false;
                if(App.User.Status == "ready")
                {
                    Analytics.TrackEvent("Terms Accepted");
                    Shell.Current.GoToAsync("//welcome");
                }else
                {
                    // Status is set before SaveUser so the stored user record holds "ready".
                    App.User.Status = "ready";
                    Analytics.TrackEvent("Terms Accepted");
                    await App.Database.SaveUser();
                    App.UpdateShell();
                }
            }
        }
    }
}

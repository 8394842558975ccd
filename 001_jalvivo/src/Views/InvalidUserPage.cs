/*
 * Page with a home button that calls App.UpdateShell, and that logs an App Center "Page Viewed"
 * event each time it appears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvalidUserPage : ContentPage
    {
        public InvalidUserPage()
        {
            InitializeComponent();
        }

        private void BtnHome_OnClicked(object sender, EventArgs e)
        {
            // Nothing else happens on this page after the tap; App.UpdateShell decides what shows
            // next.
            App.UpdateShell();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing runs on every appearance, not once per construction, so returning to
            // this page logs another event.
            Analytics.TrackEvent("Page Viewed", new System.Collections.Generic.Dictionary<string, string> { { "name", "Invalid User Page" } });
        }
    }
}

/*
 * Implements the IFluxShell callbacks on the loading page. Incoming messages become Notification
 * objects added to App.AppViewModel on the main thread. Push tokens are cached in
 * Application.Current.Properties under "pushtoken" and sent through IFluxPushRegistration when
 * they change and the user already has a token. Appearing logs a page view to App Center
 * Analytics.
 */
using System;
using jalvivo.Interfaces;
using jalvivo.Models;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage, IFluxShell
    {

        public LoadingPage()
        {
            InitializeComponent();
        }

        public void AddMessage(string message)
        {
            AddMessage(message, "U");
        }

        public void AddMessage(string message, string type)
        {
            // Marshals onto the UI thread so the view model is always changed there, whatever
            // thread raised the message.
            Device.BeginInvokeOnMainThread(() =>
            {
                App.AppViewModel.AddMessage(new Notification { Sent = DateTime.Now, IsDismissed = false, Message = message});
            });
        }


        public void AddToken(string token)
        {
            if (!Application.Current.Properties.ContainsKey("pushtoken"))
            {
                Application.Current.Properties["pushtoken"] = token;
            }

            // On the first call the key was just set to this token, so registration only runs when
            // a later token differs from the cached one.
            if (token != (string)Application.Current.Properties["pushtoken"])
            {
                Application.Current.Properties["pushtoken"] = token;
                // Without a user token, the new push token is cached but not registered.
                if (!string.IsNullOrEmpty(App.User.Token))
                {
                    DependencyService.Get<IFluxPushRegistration>().registerWithFluxServer(token, App.User.Token);
                }
            }
        }

        public void onMessageReceived(object sender, string msg)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Notification n = new Notification();
                n.Message = msg;
                // Shows the text as a long platform alert before recording it in the view model.
                DependencyService.Get<IMessage>().LongAlert(msg);
                App.AppViewModel.AddMessage(n);
            });
        }

        #region Lifecycle

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Analytics.TrackEvent("Page Viewed", new System.Collections.Generic.Dictionary<string, string> {
                { "name", "Loading Page" }
            });
        }

        #endregion
    }

}

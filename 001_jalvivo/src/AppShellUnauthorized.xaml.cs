/*
 * Shell for users who are not signed in. The constructor registers two routes, both in its own
 * dictionary and with Shell routing, then adds a debug flyout entry in test mode. Setup errors are
 * reported to App Center instead of being thrown. It reloads the message list on the main thread
 * when asked to add a message. It also keeps the push token in application properties and
 * re-registers with the server when the token changes and a user token exists.
 */
using jalvivo.Interfaces;
using jalvivo.Models;
using jalvivo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Forms.Internals;

namespace jalvivo
{
    public partial class AppShellUnauthorized : Xamarin.Forms.Shell, IFluxShell
    {
        public Dictionary<string, Type> Routes { get { return routes; } }
        /// <summary>
        /// Backs Routes for IFluxShell. Its keys are the same strings passed to
        /// Routing.RegisterRoute below, so lookups by route name resolve to the page type.
        /// </summary>
        Dictionary<string, Type> routes = new Dictionary<string, Type>();
        User user = App.User;

        public AppShellUnauthorized()
        {
            // An exception at any step skips the steps after it and is only tracked, so the shell
            // can exist without routes or the debug menu.
            try
            {
                InitializeComponent();
                RegisterRoutes();
                InitializeMenu();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        void RegisterRoutes()
        {
            routes.Add("notifications", typeof(NotificationsPage));
            routes.Add("terms", typeof(TermsPage));

            Routing.RegisterRoute("terms", typeof(TermsPage));
            Routing.RegisterRoute("notifications", typeof(NotificationsPage));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Subscribe<object, string>(this, "NotificationRecieved", onMessageReceived);
        }

        public void onMessageReceived(object sender, string msg)
        { }

        public void AddMessage(string message)
        {
            AddMessage(message, "U");
        }
        public void AddMessage(string message, string type)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                var unreadCount = App.AppViewModel.MessageCount;

                App.AppViewModel.LoadMessages();

                });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        void InitializeMenu()
        {

            // Only test mode adds this entry. It opens DebugAPIPage at route "debugapi" with an
            // icon-font glyph.
            if (App.TestMode)
            {
                Items.Add(new FlyoutItem {
                    FlyoutDisplayOptions = FlyoutDisplayOptions.AsMultipleItems,
                    Items =
                    {
                        new ShellContent()
                        {
                            Icon= "\uf127", //link
                            ContentTemplate = new DataTemplate(typeof(DebugAPIPage)),
                            Route="debugapi",
                            IsTabStop=false,
                            Title="Debug API Log",
                            ClassId="ionicon"
                        }
                    }

                });
            }
        }

        /// <summary>
        /// With token "a" on first use, the key is missing, "a" is stored, and the equality check
        /// returns at once, so the first token never triggers registration. A later call with "b"
        /// stores "b" and registers it, but only when App.User.Token is non-empty.
        /// </summary>
        public void AddToken(string token)
        {
            if (!Application.Current.Properties.ContainsKey("pushtoken"))
            {
                Application.Current.Properties["pushtoken"] = token;
            }

            if (token == (string)Application.Current.Properties["pushtoken"])
            {
                return;
            }
            else
            {
                Application.Current.Properties["pushtoken"] = token;
                if (!string.IsNullOrEmpty(App.User.Token))
                {
                    DependencyService.Get<IFluxPushRegistration>().registerWithFluxServer(token, App.User.Token);
                }
            }

        }
    }
}

using jalvivo.CustomRenderers;
using jalvivo.Interfaces;
using jalvivo.Models;
using jalvivo.ViewModels;
using jalvivo.Views;
using jalvivo.Views.Profile;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using jalvivo;
using Xamarin.Essentials;
using jalvivo.Services;
using Rg.Plugins.Popup.Extensions;

namespace jalvivo
{
    [QueryProperty(nameof(ShowNotificationCount), "showNotificationCount")]
    [XamlFilePath("AppShell.xaml")]
    public partial class AppShell : Shell, IFluxShell
    {
        public Dictionary<string, Type> Routes { get { return routes; } }
        /// <summary>
        /// Filled once per instance. A second RegisterRoutes call would throw on the duplicate
        /// keys.
        /// </summary>
        Dictionary<string, Type> routes = new Dictionary<string, Type>();
        User user = App.User;

        public AppShell()
        {
            try
            {
                InitializeComponent();
                RegisterRoutes();
                InitializeMenu();

                PreloadPages();
                // Each key must exist and hold a bool. A missing key throws, is reported below,
                // and skips the visibility settings after it. Routes not found in the flyout are
                // ignored.
                SetMenuVisibility("mileage", (bool)Application.Current.Properties["showMileage"]);
                SetMenuVisibility("tyrepressure", (bool)Application.Current.Properties["showTPMS"]);
                SetMenuVisibility("battery", (bool)Application.Current.Properties["showStarterBattery"]);
                SetMenuVisibility("engine", (bool)Application.Current.Properties["showEngineLoad"]);
                SetMenuVisibility("advisories", (bool)Application.Current.Properties["showAdvisories"]);
                SetMenuVisibility("health", (bool)Application.Current.Properties["showHealthStats"]);
                SetMenuVisibility("endurance", (bool)Application.Current.Properties["showERC"]);
                SetMenuVisibility("devices", (bool)Application.Current.Properties["showDeviceStatus"]);
                SetMenuVisibility("drivers", (bool)Application.Current.Properties["drivers_visible"]);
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
            try
            {
                base.OnAppearing();

                MessagingCenter.Subscribe<object, string>(this, "NotificationRecieved", onMessageReceived);

                //existing users with no push token
                if (!Application.Current.Properties.ContainsKey("tokenreceived"))
                {
                    // Only whether the key exists is checked, not its value.
                    MessagingCenter.Send(this, "getToken");
                }

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            
        }

        public void onMessageReceived(object sender, string msg)
        { }

        public void AddMessage(string message)
        {
            AddMessage(message, "U");
        }
        public void AddMessage(string message, string type)
        {
            try { 
            // Queued to the main thread because it navigates and reads the current page. The
            // surrounding try covers only the queuing, not errors raised inside the lambda.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (type == "U" && Current.CurrentPage.ToString().Contains("Unauthorized"))
                {
                    //make sure we are still unauthorized
                    return;
                }
                var unreadCount = App.AppViewModel.MessageCount;

                App.AppViewModel.LoadMessages();
                    // "PR" on the profile page reloads that page in place. Any other case opens
                    // notifications, unless a popup is on top.
                    if (type == "PR" && Current.CurrentPage.ToString().Contains("Profile"))
                    {
                        ((ProfilePage)Current.CurrentPage).ReloadPage();
                    }
                    else
                    {
                        if (!Current.CurrentPage.ToString().Contains("PopupPage"))
                        { 
                            // The "//" prefix makes this an absolute route, so it does not push
                            // onto the current stack.
                            await Current.GoToAsync("//" + AppConstants.Pages.notifications.ToString());
                        }
                    }
                    Preferences.Set("PreviousMessagePreLogon", "");
                    //reset badge
                    int previous = Preferences.Get("MessageBadgeCount", 0);
                    Preferences.Set("MessageBadgeCount", 0);
                    var count = App.AppViewModel.MessageCount;
                    if (previous > 0)
                    {
                        await DependencyService.Get<IFluxPushRegistration>().SetBadgeCount(count);
                    }
                });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        void InitializeMenu()
        {
            // The menu stays hidden until "menusfinished" is true, and that key must already be
            // set.
            menu.Hidden = ((bool)Application.Current.Properties["menusfinished"] == true) ? false : true;

            if (App.TestMode)
            {
                Items.Add(new FlyoutItem {
                    FlyoutDisplayOptions = FlyoutDisplayOptions.AsSingleItem,
                    Items =
                    {
                        new ShellContent()
                        {
                            Icon= "\uf127", //link
                            ContentTemplate = new DataTemplate(typeof(DebugAPIPage)),
                            Route="debugapi",
                            IsTabStop=false,
                            Title="Debug API Log"
                        }
                    }

                });
            }
        }

        /// <summary>
        /// The first token ever seen is only stored, so it then matches itself and is not sent to
        /// the server here; only a later, different token is. The stored value changes even without
        /// a user token, so repeating that same token afterwards does nothing.
        /// </summary>
        public void AddToken(string token)
        {
            if(!Application.Current.Properties.ContainsKey("pushtoken")){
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

        void SetMenuVisibility(string route, bool shown)
        {
            // Searches items, then sections, then contents. If a route appears twice, only the
            // first match changes.
            ShellContent current = Items.SelectMany(item => item.Items).SelectMany(section => section.Items).FirstOrDefault(content => content.Route == route);
            if (current != null)
            {
                current.FlyoutItemIsVisible = shown;
            }
        }
    }
}

/*
 * Builds the app's flyout menu, registers extra navigation routes, and reacts to navigation, push
 * notifications and push tokens. InitializeMenu turns a fixed list of menu definitions into one
 * FlyoutItem per route, stores them in MenuItems, and shows only the entries that don't need a
 * login. RenderSideMenu then inserts the logged-in entries at fixed positions, and adds the
 * referral and review entries when the referral service reports the user as qualified. Incoming
 * messages arrive through MessagingCenter or AddMessage; each one raises a long alert on the main
 * thread and updates the app view model's message list.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Plugin.StoreReview;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Extensions;
using jalvivo.Views;
using jalvivo.Models;
using jalvivo.Views.Popups;
using jalvivo.Interfaces;
using jalvivo.Services;
using MenuItem = jalvivo.Models.MenuItem;

namespace jalvivo
{
    public partial class AppShell : Xamarin.Forms.Shell, IFluxShell
    {

        /// <summary>
        /// Secondary pages registered with Routing in RegisterRoutes, keyed by route name.
        /// </summary>
        public Dictionary<string, Type> Routes
        {
            get { return routes; }
        }

        Dictionary<string, Type> routes = new Dictionary<string, Type>();
        /// <summary>
        /// Menu definitions, in the order their flyout items are created.
        /// </summary>
        List<MenuItem> items = new List<MenuItem>();
        /// <summary>
        /// One FlyoutItem per menu route, keyed by route. This includes entries that are not
        /// currently shown, so RenderSideMenu can insert them by key later.
        /// </summary>
        public Dictionary<string, FlyoutItem> MenuItems = new Dictionary<string, FlyoutItem>();
        User user = App.User;


        /// <summary>
        /// InitializeMenu must run before RenderSideMenu, because RenderSideMenu looks up entries
        /// in MenuItems by key. Any exception is reported to App Center instead of being thrown, so
        /// the shell can end up with a partial menu.
        /// </summary>
        public AppShell()
        {
            try
            {
                InitializeComponent();

                InitializeMenu();
                RegisterRoutes();
                RenderSideMenu();
            }
            catch (Exception e) {
                Crashes.TrackError(e);
            }

        }

        void InitializeMenu()
        {

            items.Add(new MenuItem
            {
                Title = "Home",
                DataTemplate = new DataTemplate(typeof(Home)),
                Route = "welcome",
                LoggedInOnly = false,
                FontIcon = "\uF447"
            });

            items.Add(new MenuItem
            {
                Title = "Your Score",
                DataTemplate = new DataTemplate(typeof(ScorePage)),
                Route = "score",
                LoggedInOnly = true,
                FontIcon = "\uF2B3"
            });
            items.Add(new MenuItem
            {
                Title = "Mileage",
                DataTemplate = new DataTemplate(typeof(MileagePage)),
                Route = "mileage",
                LoggedInOnly = true,
                FontIcon = "\uF2A3"
            });
            items.Add(new MenuItem
            {
                Title = "Smartbox Battery",
                DataTemplate = new DataTemplate(typeof(BatteryPage)),
                Route = "battery",
                LoggedInOnly = true,
                FontIcon = "\uF3E5"
            });
            items.Add(new MenuItem
            {
                Title = "Journeys",
                DataTemplate = new DataTemplate(typeof(JourneysPage)),
                Route = "journeys",
                LoggedInOnly = true,
                PolicyHolderOnly = false,
                FontIcon = "\uF2C1"
            });

            items.Add(new MenuItem
            {
                Title = "Refer a Friend",
                DataTemplate = new DataTemplate(typeof(ReferPage)),
                Route = "refer",
                LoggedInOnly = true,
                PolicyHolderOnly = false,
                FontIcon = "\uF419" 
            });

            items.Add(new MenuItem
            {
                Title = "News",
                DataTemplate = new DataTemplate(typeof(NewsPage)),
                Route = "news",
                LoggedInOnly = false,
                FontIcon = "\uF3FB"
            });

            items.Add(new MenuItem
            {
                Title = "FAQ",
                DataTemplate = new DataTemplate(typeof(FAQCategoryList)),
                Route = "faq",
                LoggedInOnly = false,
                FontIcon = "\uF059",
                FontType = "fontawesome"
            });
            items.Add(new MenuItem
            {
                Title = "Terms",
                DataTemplate = new DataTemplate(typeof(TermsPage)),
                Route = "terms",
                LoggedInOnly = false,
                FontIcon = "\uF471"
            });
            // The contact entry is only added when a branch name is known. That makes the null
            // check inside the title always true, so the title is "Contact " followed by the
            // branch name.
            if ((App.AppViewModel.Contacts?.BranchName != null))
            {
                items.Add(new MenuItem
                {
                    Title = App.AppViewModel.Contacts != null ? "Contact " + App.AppViewModel.Contacts.BranchName : "Contact",
                    DataTemplate = new DataTemplate(typeof(ContactPage)),
                    Route = "contact",
                    LoggedInOnly = false,
                    FontIcon = "\uF4B9"
                });
            }
            items.Add(new MenuItem
            {
                Title = "Share your Experience",
                DataTemplate = new DataTemplate(typeof(ReviewPage)),
                Route = "review",
                LoggedInOnly = true,
                FontIcon = "\uF251"
            });
            items.Add(new MenuItem
            {
                Title = "Your Statistics",
                DataTemplate = new DataTemplate(typeof(ProgressPage)),
                Route = "statistics",
                LoggedInOnly = true,
                FontIcon = "\uF201",
                FontType = "fontawesome"
            });
            items.Add(new MenuItem
            {
                Title = "Communications",
                DataTemplate = new DataTemplate(typeof(NotificationsPage)),
                Route = "notifications",
                LoggedInOnly = true,
                FontIcon = "\uF3E1"
            });
            items.Add(new MenuItem
            {
                Title = "Account",
                DataTemplate = new DataTemplate(typeof(AccountPage)),
                Route = "account",
                LoggedInOnly = false,
                FontIcon = "\uF47D"
            });
            items.Add(new MenuItem
            {
                Title = "Debug Options",
                DataTemplate = new DataTemplate(typeof(DebugPage)),
                Route = "debug",
                LoggedInOnly = true,
                FontIcon = "\uF43C"
            });
            items.Add(new MenuItem
            {
                Title = "Debug API Log",
                DataTemplate = new DataTemplate(typeof(DebugAPIPage)),
                Route = "debugapi",
                LoggedInOnly = true,
                FontIcon = "\uF127"
            });


            // Dictionary.Add throws on a duplicate key, so every Route in items must be distinct.
            foreach(MenuItem item in items)
            {
                FlyoutItem flyout = new FlyoutItem();
                // Each FlyoutItem wraps exactly one ShellContent. The font family name travels in
                // ClassId.
                flyout.FlyoutDisplayOptions = FlyoutDisplayOptions.AsMultipleItems;
                flyout.Items.Add(new ShellContent
                {
                    Icon = item.FontIcon,
                    ContentTemplate = item.DataTemplate,
                    Route = item.Route,
                    IsTabStop = false,
                    Title = item.Title,
                    ClassId = item.FontType
                });

                MenuItems.Add(item.Route, flyout);
                
                // The initial values are what's shown for users that aren't logged in.

                if (item.LoggedInOnly == false)
                {
                    this.Items.Add(flyout);
                }
            }
            
        } 

        /// <summary>
        /// Dictionary.Add throws on a repeated key, and Routing.RegisterRoute rejects a route
        /// registered twice. Both are reached only from the constructor, so this runs once per
        /// shell.
        /// </summary>
        void RegisterRoutes()
        {
            routes.Add("scorehistory", typeof(ScoreHistoryPage));
            routes.Add("milehistory", typeof(MileageHistory));
            routes.Add("journey", typeof(JourneyPage));
            routes.Add("notifications", typeof(NotificationsPage));
            routes.Add("faq", typeof(FAQCategoryList));
            foreach (var item in routes) {
                Routing.RegisterRoute(item.Key, item.Value);   
            }
        }


        /// <summary>
        /// Returning true marks the hardware back press as handled, so the shell never pops a page
        /// or leaves the app from it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }


        /// <summary>
        /// Any target whose location contains "review" anywhere in it is cancelled and shows the
        /// review popup instead. For example, "//review" never reaches ReviewPage through the
        /// shell.
        /// </summary>
        protected override void OnNavigating(ShellNavigatingEventArgs args)
        {

            
            if(args.Target.Location.ToString().Contains("review"))
            {
                ShowReviewPopup();
                args.Cancel();
            }
            base.OnNavigating(args);
        }


        /// <summary>
        /// This is async void, so OnNavigating does not wait for the popup, and an exception here
        /// is not caught by that caller.
        /// </summary>
        private async void ShowReviewPopup()
        {

            await Application.Current.MainPage.Navigation.PushPopupAsync(new ReviewPopup());
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // One subscription however often the shell appears.
            MessagingCenter.Unsubscribe<object, string>(this, "NotificationRecieved");
            MessagingCenter.Subscribe<object, string>(this, "NotificationRecieved", onMessageReceived);
            RequestPushToken();
        }




        /// <summary>
        /// The constructor calls this without awaiting it. The logged-in entries are inserted
        /// synchronously, while the referral and review entries appear only after GetFriends
        /// completes. Any exception is reported and written to the console rather than thrown.
        /// </summary>
        public async void RenderSideMenu()
        {
            try
            {
                if (App.User.Token != null)
                {
                    AppCenter.SetUserId(App.User.Token);
                }

                CurrentItem = MenuItems["welcome"];


                // Traced for a logged-in user with a contact entry: inserting at 1–4 gives
                // welcome, score, mileage, battery, journeys, news, faq, terms, contact, account.
                // Statistics then lands at 8 and notifications at 9, both before contact.
                if (App.User.isAuthenticated && App.User.Status == "ready") 
                {
                    App.AppViewModel.LoadMessages();

                    // Should only be displayed when policy is active

                    this.Items.Insert(1, MenuItems["score"]);
                    this.Items.Insert(2, MenuItems["mileage"]);
                    this.Items.Insert(3, MenuItems["battery"]);
                    this.Items.Insert(4, MenuItems["journeys"]); 
                    this.Items.Insert(8, MenuItems["statistics"]);
                    this.Items.Insert(9, MenuItems["notifications"]);
                    if (App.TestMode)
                    {
                        this.Items.Insert(10, MenuItems["debug"]);
                        // Both inserts use index 10, so debugapi ends up ahead of debug.
                        this.Items.Insert(10, MenuItems["debugapi"]);
                    }
                       
                }


                ReferService svc = new ReferService();
                var result = await svc.GetFriends(true, false);

                if(result.Item1.IsQualified)
                {
                    // These positions assume whatever the login branch above has already inserted.
                    // When that branch is skipped, there are only five or six items, so the review
                    // entry goes at the end.
                    this.Items.Insert(5, MenuItems["refer"]);
                    // Example without the login branch and without contact: welcome, news, faq,
                    // terms and account (5 items). Refer is inserted at 5, the end, and review at
                    // Math.Min(8, 6) = 6.
                    this.Items.Insert(Math.Min(8, this.Items.Count), MenuItems["review"]);

                    try
                    {
                        if (App.friendApprovedTime is null)
                        {
                            // If the user gets qualification without having to wait for approval, we want to set a time anyway
                            App.friendApprovedTime = DateTime.Now;
                        }
                    }

                    catch(Exception e)
                    {
                        Crashes.TrackError(e);
                    }
                }
                else
                {
                    // A user who is not qualified has the approval time cleared, so it is set
                    // again on the next qualification.
                    App.friendApprovedTime = null;
                }

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                Console.WriteLine(e);
            }
        }


        /// <summary>
        /// The MessagingCenter callback can run off the UI thread, so the alert and the view-model
        /// update are marshalled onto the main thread.
        /// </summary>
        public void onMessageReceived(object sender, string msg)
        {

            Device.BeginInvokeOnMainThread(() => {

                Notification n = new Notification();
                n.Message = msg;

                DependencyService.Get<Interfaces.IMessage>().LongAlert(msg);

                App.AppViewModel.AddMessage(n);
            });
        }

        /// <summary>
        /// "U" is the type that means no navigation.
        /// </summary>
        public void AddMessage(string message)
        {
            AddMessage(message, "U");

        }
        /// <summary>
        /// Any type other than "U" is treated as an absolute shell route, so "news" navigates to
        /// "//news". Navigation failures are swallowed, so the list update and ResetBadge still run
        /// after a bad route.
        /// </summary>
        public void AddMessage(string message, string type)
        {

            Device.BeginInvokeOnMainThread(async () => {
                DependencyService.Get<Interfaces.IMessage>().LongAlert(message);

                if(type != "U")
                {
                    try
                    {
                        await Shell.Current.GoToAsync("//" + type);
                    }
                    catch(Exception)
                    {

                    }
                }


                // In test mode the notification is added locally with the current time; otherwise
                // the list is reloaded through LoadMessages.
                if (App.TestMode)
                {
                    App.AppViewModel.AddMessage(new Notification { Sent = DateTime.Now, IsDismissed = false, Message = message });
                }
                else
                {
                    App.AppViewModel.LoadMessages();
                }
                await ResetBadge();
            });
            
        }

        /// <summary>
        /// The first token seen is stored and not sent to the server, because the comparison below
        /// then finds it equal. Example: stored "A", new "B": "B" is stored, and it is registered
        /// with the server only if the user has a non-empty token.
        /// </summary>
        public void AddToken(string token)
        {

            if(!Application.Current.Properties.ContainsKey("pushtoken"))
            {
                Application.Current.Properties["pushtoken"] = token;
            }

            
            if (token != Application.Current.Properties["pushtoken"] as string)
            {
                Application.Current.Properties["pushtoken"] = token;
                if(!String.IsNullOrEmpty(App.User.Token))
                    DependencyService.Get<IFluxPushRegistration>().registerWithFluxServer(token, App.User.Token);
            }
            
        }
    }

    
}

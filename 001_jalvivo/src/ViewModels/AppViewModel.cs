/*
 * Central app view model that holds the user's notifications, terms, contacts and chosen app type.
 * Load methods act only when App.User is ready or authenticated, fetch from their services, and
 * publish results through SetProperty so bindings refresh. Message edits go through App.Database
 * and then reload or recount, so MessageCount tracks the number of undismissed notifications.
 * AppType is kept in step with Preferences under the key appType, and the AccentColor resource is
 * restyled when the type changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using jalvivo.Models;
using Plugin.StoreReview;
using Xamarin.Essentials;
using jalvivo.Services;
using Xamarin.Forms.Xaml;
using jalvivo.Helpers;
using Microsoft.AppCenter.Crashes;
using System.Runtime.CompilerServices;

namespace jalvivo.ViewModels
{
    public class AppViewModel : BaseViewModel
    {
        /// <summary>
        /// In mock mode the constructor swaps this for a mock; the terms and contacts services are
        /// never swapped.
        /// </summary>
        Interfaces.INotificationService notificationService = new Services.NotificationService();
        Services.TermsService termsService = new Services.TermsService();
        Interfaces.IContactsService contactsService = new Services.ContactsService();

        private AppTerms terms;
        private ContactsResponse contacts;
        private int messageCount;
        private bool useNativeMap;
        private bool isDebug;

        public int MessageCount
        {
            get { return messageCount; }
            set { SetProperty(ref messageCount, value); }
        }

        public List<Notification> Notifications
        {
            get { return notifications; }
            set { SetProperty(ref notifications, value); }
        }

        public List<APIResponse> APIResponses
        {
            get { return aPIResponses; }
            set { SetProperty(ref aPIResponses, value); }
        }

        public User User { get; set; }

        public ContactsResponse Contacts
        {
            get { return this.contacts; }
            set { SetProperty(ref this.contacts, value); }
        }

        public AppTerms Terms
        {
            get { return this.terms; }
            set { SetProperty(ref this.terms, value); }
        }

        public bool UseNativeMap
        {
            get { return this.useNativeMap; }
            set { SetProperty(ref this.useNativeMap, value); }
        }

        public bool IsDebug
        {
            get { return this.isDebug; }
            set { SetProperty(ref this.isDebug, value); }
        }

        /// <summary>
        /// These start as empty lists, so ClearMessages and AddMessage can run before LoadMessages
        /// has filled them.
        /// </summary>
        List<Notification> notifications = new List<Notification>();
        List<APIResponse> aPIResponses = new List<APIResponse>();
        /// <summary>
        /// Cached copy of the last app type seen, compared against new values so the accent colour
        /// is restyled only on a change.
        /// </summary>
        string _appType = "Standard";
        public ICommand PageCommand { get; set; }


        public AppViewModel()
        {
            User = App.User;
            PageCommand = new Command(ExecutePageCommand);

            if (App.MockMode)
            {
                notificationService = new MockNotificationService();
            }

            // Assigned to the backing field, so no property change is raised during construction.
            useNativeMap = true;

        }

        /// <summary>
        /// Navigates to the route passed as the command parameter, but only for a user whose Status
        /// is ready; other users stay on the current page.
        /// </summary>
        async void ExecutePageCommand(object parameter)
        {
            bool load = true;

            if (App.User.Status == "ready")
            {
                if (load) await Shell.Current.GoToAsync(parameter as string);
            }

        }



        /// <summary>
        /// Notifications are sorted newest first by Sent, and the undismissed ones are counted;
        /// five fetched with two dismissed gives MessageCount 3. A user who is not ready gets an
        /// empty list, a zero count and false.
        /// </summary>
        public async Task<bool> LoadMessages()
        {
            if (App.User.Status == "ready")
            {
                var res = await notificationService.GetNotifications("notifications");
                Notifications = res.Item1.OrderByDescending(s => s.Sent).ToList();

                MessageCount = Notifications.Where(n => n.IsDismissed == false).Count();
                
                return true;
            }
            else
            {
                Notifications = new List<Notification>();
                MessageCount = 0;
            }

            return false;
        }

        public async Task<bool> LoadTerms()
        {
            try
            {
                if (App.User.isAuthenticated)
                {
                    IsBusy = true;
                    var res = await termsService.GetTerms(true);
                    Terms = res.Item1;

                    // When terms need a signature, a ready user moves to verified, is saved, and
                    // the shell is rebuilt; ExecutePageCommand stops navigating for that user.
                    if (Terms.AppTermsSignatureRequired == true && App.User.Status == "ready")
                    {
                        App.User.Status = "verified";
                        await App.Database.SaveUser();
                        App.UpdateShell();
                    }

                    IsBusy = false;
                    return true;
                }
                else return false;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false.
                Crashes.TrackError(ex);
                IsBusy = false;
                return false;
            }
        }

        public async Task<bool> LoadContacts()
        {
            try
            {
                // Unauthenticated users get false without a service call; any failure is logged
                // and reported as false with IsBusy reset.
                if (App.User.isAuthenticated)
                {
                    IsBusy = true;
                    var res = await contactsService.GetContacts(true);
                    Contacts = res.Item1;
                    IsBusy = false;
                    return true;
                }
                else return false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                IsBusy = false;
                return false;
            }
        }





        /// <summary>
        /// Empties the current list in place, with no property change and no update to
        /// MessageCount.
        /// </summary>
        public void ClearMessages()
        {
            Notifications.Clear();
        }


        public async void MarkMessagesAsRead()
        {
            if (Notifications != null)
            {
                
                // Each notification is dismissed and saved one at a time before the list is
                // reloaded; the reload is not awaited, so this method returns before the count
                // refreshes.
                foreach (Notification notification in Notifications)
                {
                    notification.IsDismissed = true;
                    await App.Database.SaveNotification(notification);
                }
                
                LoadMessages();
            }
        }

        public async Task<bool> DeleteMessage(Notification notification)
        {
            try
            {
                // The list is reloaded after the delete so it and the count show the change; an
                // exception from either step gives false.
                await notificationService.DeleteNotification(notification);
                await LoadMessages();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The message is put at the top of the list and the unread count recalculated.
        /// </summary>
        public void AddMessage(Notification msg)
        {
            // A new list is built rather than inserting in place, so the setter receives a new
            // list; two unread messages plus a new unread one gives MessageCount 3.
            Notifications = new[] { msg }.Concat(Notifications).ToList();
            MessageCount = Notifications.Where(n => n.IsDismissed == false).Count();
        }

        public async Task<bool> MarkAsUnread(Notification notification)
        {
            try
            {
                // Only the stored copy changes; Notifications and MessageCount stay as they are
                // until the next LoadMessages.
                notification.IsDismissed = false;
                await App.Database.SaveNotification(notification);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> SignTerms(string termsName, string termsVersion)
        {
            // After a successful signature the terms are fetched again so Terms shows the signed
            // state; there is no try here, so service exceptions reach the caller.
            if (await termsService.SignTerms(termsName, termsVersion))
            {
                var res = await termsService.GetTerms(true);
                Terms = res.Item1;
                return true;               
            }
            else return false;  
            
        }

        public async Task<bool> SetAppType(string appType)
        {
            try
            {


                // Returns false when the type is unchanged; this method never writes _appType, and
                // the AppType accessors do that after calling it.
                if (appType == this._appType)
                {
                    return false;
                }

                if (appType == "Advanced")
                {
                    // The advanced type uses a fixed accent colour; any other value falls back to
                    // the PrimaryColor resource.
                    Application.Current.Resources["AccentColor"] = Color.FromHex("#ff9b00");
                }
                else
                {
                    Application.Current.Resources["AccentColor"] = Application.Current.Resources["PrimaryColor"];
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public string AppType
        {
            get
            {

                // Reading AppType restyles when the stored preference differs from the cache; a
                // stored Advanced with a cached Standard applies the advanced accent and then
                // caches Advanced.
                string tempAppType = Preferences.Get("appType", "Standard");
                if (tempAppType != this._appType)
                {
                    SetAppType(tempAppType);
                }
                this._appType = tempAppType;
                return tempAppType;

            }

            set
            {

                // The colour is applied on a change, then the value is cached and persisted, and a
                // change is raised even when the value is the same.
                if (value != this._appType)
                {
                    SetAppType(value);
                }
                this._appType = value;


                Preferences.Set("appType", value);

                OnPropertyChanged(nameof(AppType));
            }
        }


    }
}

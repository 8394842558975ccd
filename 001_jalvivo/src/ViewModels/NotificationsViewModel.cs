/*
 * Shows the user's messages in three lists, one each for the "notifications", "email" and "sms"
 * channels. The lists are created once and then cleared and refilled by Load, so bindings keep the
 * same collection instances. The delete and mark commands call App.AppViewModel and then start a
 * fresh Load.
 */
using System;
using jalvivo.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using jalvivo.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace jalvivo.ViewModels
{
    public class NotificationsViewModel : BaseViewModel
    {
        NotificationService notificationService;

        public ObservableCollection<Notification> Notifications { get; set; }
        public ObservableCollection<Notification> Emails { get; set; }
        public ObservableCollection<Notification> Sms { get; set; }

        public ICommand DeleteMessageCommand { get; set; }
        public ICommand MarkReadCommand { get; set; }

        public NotificationsViewModel()
        {
            notificationService = new NotificationService();

            Notifications = new ObservableCollection<Notification>();
            Emails = new ObservableCollection<Notification>();
            Sms = new ObservableCollection<Notification>();

            DeleteMessageCommand = new Command(ExecuteDeleteMessage);
            MarkReadCommand = new Command(ExecuteMarkRead);
        }

        async void ExecuteMarkRead(object obj)
        {
            // Ignores any parameter that is not a Notification. Load is started without being
            // awaited, so the command returns while the lists refresh.
            if (obj is Notification notification)
            {
                await App.AppViewModel.MarkAsUnread(notification);
                Load();
            }
        }

        async void ExecuteDeleteMessage(object obj)
        {
            if (obj is Notification notification)
            {
                await App.AppViewModel.DeleteMessage(notification);
                Load();
            }
        }

        public async Task Load()
        {
            IsBusy = true;

            try
            {
                // All three lists are emptied before any fetch, and nothing is added until all
                // three fetches succeed, so a failed fetch leaves every list empty.
                Notifications.Clear();
                Emails.Clear();
                Sms.Clear();

                var (notifications, _) =
                    await notificationService.GetNotifications("notifications");
                var (emails, _) = await notificationService.GetNotifications("email");
                var (sms, _) = await notificationService.GetNotifications("sms");

                foreach (var email in emails.OrderByDescending(x => x.Sent))
                    Emails.Add(email);

                foreach (var n in notifications.OrderByDescending(x => x.Sent))
                {
                    // Notifications with no type are given "notification" before they are added.
                    if (n.type == null)
                        n.type = "notification";

                    Notifications.Add(n);
                }

                foreach (var s in sms.OrderByDescending(x => x.Sent))
                    Sms.Add(s);

                OnPropertyChanged(nameof(Emails));
                OnPropertyChanged(nameof(Notifications));
                OnPropertyChanged(nameof(Sms));
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}

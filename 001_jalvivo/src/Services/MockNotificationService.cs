/*
 * Returns fixed test data in place of server notifications. GetNotifications builds two
 * notifications, Ids 0 and 1, sent now and one day earlier, and reports the current time as the
 * refresh date. DeleteNotification does nothing and reports success.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using jalvivo.Helpers;
using jalvivo.Interfaces;
using jalvivo.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace jalvivo.Services
{
    public class MockNotificationService : INotificationService
    {
        public Task<(List<Notification> notifications, DateTime lastRefreshDate)> GetNotifications(string type)
        {
            var not = new List<Notification>(); 

            for(int i=0; i<2; i++)
            {
                not.Add(new Notification { Id = i, IsDismissed = false, Message = $"This is a test message #{i.ToString()}", Sent = DateTime.Now.AddDays(i*-1) });
            }

            return Task.FromResult((not, DateTime.Now));
        }

        public Task<bool> DeleteNotification(Notification notification)
        {
            return Task.FromResult(true);
        }
    }
}

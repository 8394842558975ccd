using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using jalvivo.Helpers;
using jalvivo.Interfaces;
using jalvivo.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace jalvivo.Services
{
    public class NotificationService : APIConnector, INotificationService
    {
        private async Task<bool> GetNotificationsFromServer(string type)
        {
            var lastCheck = await App.Database.GetAPICheck(type); // Get date of last successful API call from SQLite API table
            
            // If we have never checked then add a blank record
            if (lastCheck==null)
            {
                // With no stored check, the server is asked for the last 30 days.
                lastCheck = new LastAPICheck { Api = type, Date = DateTime.Now.AddDays(-30) }; 
            }

            // The "notification" type maps to the plural endpoint name; every other type is used
            // as the path as given.
            var typeout = "notifications";
            if (type!="notification"){
                typeout = type;
            }

            // The stored local time is sent to the server as UTC, without a zone suffix.
            var date = lastCheck.Date.ToUniversalTime();
            var fromdate = date.ToString("yyyy-MM-ddTHH:mm:ss");
            var query = "api/mobileappv2/"+typeout+"?itxAppId={0}&fromdate={1}";
            var APICallURL = string.Format(query, App.User.Token, fromdate);
            var apiResponse = await this.APICall(APICallURL, type);

            if (apiResponse.ResponseCode == "200")
            {

                var notifications = JsonConvert.DeserializeObject<List<Notification>>(apiResponse.Response);

                foreach (var item in notifications)
                {
                    try
                    {
                        // The Id comes from the sent time as month, day, hour, minute, second with
                        // no year, so a notification sent at 14:05:09 on 3 July becomes 0703140509.
                        // Two items sent in the same second share an Id, and the same moment a
                        // year apart does too.
                        item.Id = int.Parse(item.Sent.ToString("MMddHHmmss"));
                        item.type = type;

                        await App.Database.SaveNotification(item);
                    }
                    catch (Exception ex)
                    {
                        // A bad item is logged and skipped so the rest of the batch is still
                        // saved.
                        Crashes.TrackError(ex);
                    }
                }

                return true;
            }
            else
            {
                return false;
            }
        }


        public async Task<(List<Notification> notifications, DateTime lastRefreshDate)> GetNotifications(string type)
        {
            bool doCall = false;
            var lastCheck = await App.Database.GetAPICheck(type); // Get date of last successful API call from SQLite API table
            // If we have never checked then force a check with the API
            if (lastCheck == null)
            {
                lastCheck = new LastAPICheck { Api = type, Date = DateTime.Now.AddDays(-30) }; 
                doCall = true;
            }
            else if (lastCheck.Date < DateTime.Now.AddMinutes(-1))// Has the last check been more than one minute ago?
            {
                doCall = true;
            }

            if (doCall)
            {
                // The check date only moves forward when the call succeeds, so a failed call is
                // retried on the next request.
                if (await GetNotificationsFromServer(type))
                {
                    lastCheck.Date = DateTime.Now;
                    await App.Database.SaveLastAPICheck(lastCheck);
                }
            }

        
            // The cache is returned even when the server call fails or is skipped.
            return (notifications: await App.Database.GetNotifications(type), lastCheck.Date);

        }

        public async Task<bool> DeleteNotification(Notification notification)
        {
            await App.Database.DeleteNotification(notification);
            return true;
        }

        
    }
}

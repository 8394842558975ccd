/*
 * Declares fetching a list of notifications filtered by a type string, returned with their last
 * refresh time, and deleting one notification with a bool result.
 */
using jalvivo.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace jalvivo.Interfaces
{
    public interface INotificationService
    {
        Task<(List<Notification> notifications, DateTime lastRefreshDate)> GetNotifications(string type);
        Task<bool> DeleteNotification(Notification notification);
    }
}

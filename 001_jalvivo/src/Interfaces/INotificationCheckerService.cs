/*
 * Declares two synchronous bool checks: one for notification registration and one for requesting
 * push permission.
 */
namespace jalvivo.Interfaces
{
    public interface INotificationCheckerService
    {
        bool registeredForNotifications();
        bool requestPushPermission();
    }
}

/*
 * Declares a platform call that registers the app for notifications.
 */
namespace MileageBook.Approval.Forms.Utilities
{
    public interface INotificationManager
    {
        void RegisterForNotifications();
    }
}

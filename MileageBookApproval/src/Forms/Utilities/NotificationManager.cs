/*
 * Holds the notification hub connection settings and passes notification registration to the
 * platform's INotificationManager. ShowNotificationInApp decides from a notification's
 * localization key whether the app shows it.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Utilities
{
    public static class NotificationManager
    {
        public static readonly string ConnectionString = "Endpoint=sb://notify-ns.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<shared-access-key>";
        public static readonly string NotificationHubPath = "<notification-hub-name>";
        public static readonly string ServerUri = "sb://notify-ns.example/";
        public static readonly string ServerKey = "SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<shared-access-key>";

        public static void RegisterForNotifications()
        {
            DependencyService.Get<INotificationManager>().RegisterForNotifications();
        }

        /// <summary>
        /// Returns false for a null or empty key and for the two reminder keys, and true for any
        /// other key. For example, NotificationReminderOneReport gives false.
        /// </summary>
        public static bool ShowNotificationInApp(string lockey)
        {
            if (string.IsNullOrEmpty(lockey))
                return false;

            if (lockey == "NotificationReminderOneReport" || lockey == "NotificationReminderMultipleReport")
                return false;

            return true;
        }

    }
}

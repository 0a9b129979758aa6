// Stands in for WindowsAzure.Messaging (Azure Notification Hubs for Android): the hub keeps the
// device's registration and its tags; nothing is sent.
using System.Collections.Generic;
using Android.Content;

namespace WindowsAzure.Messaging
{
    public static class ConnectionString
    {
        public static string CreateUsingSharedAccessKeyWithListenAccess(Java.Net.URI endPoint, string listenSecret)
        {
            return $"Endpoint={endPoint};SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey={listenSecret}";
        }
    }

    public class Registration : Java.Lang.Object
    {
        internal Registration(string notificationHubPath, string registrationId, IEnumerable<string> tags)
        {
            NotificationHubPath = notificationHubPath;
            RegistrationId = registrationId;
            Tags = new List<string>(tags ?? new string[0]);
        }

        public string NotificationHubPath { get; }
        public string RegistrationId { get; }
        public IList<string> Tags { get; }
    }

    public class NotificationHub : Java.Lang.Object
    {
        readonly string path;

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            path = notificationHubPath;
        }

        /// <summary>The device's registration with this hub, null until Register and after Unregister.</summary>
        internal static Registration Current { get; private set; }

        public Registration Register(string pnsHandle, params string[] tags)
        {
            return Current = new Registration(path, pnsHandle, tags);
        }

        public void Unregister()
        {
            Current = null;
        }
    }
}

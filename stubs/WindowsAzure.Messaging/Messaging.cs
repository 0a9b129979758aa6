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
        internal Registration(IEnumerable<string> tags)
        {
            Tags = new List<string>(tags ?? new string[0]);
        }

        public IList<string> Tags { get; }
    }

    public class NotificationHub : Java.Lang.Object
    {
        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
        }

        /// <summary>The device's registration with this hub, null until Register and after Unregister.</summary>
        internal static Registration Current { get; private set; }

        public Registration Register(string pnsHandle, params string[] tags)
        {
            return Current = new Registration(tags);
        }

        public void Unregister()
        {
            Current = null;
        }
    }
}

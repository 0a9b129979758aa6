// Stands in for the Gcm.Client component (Google Cloud Messaging): registering answers with a new
// registration id, and messages from the phone reach the app's receiver, which hands them to its
// service on a worker thread, as an IntentService works.
using System;
using System.Linq;
using Android.App;
using Android.Content;

namespace Gcm.Client
{
    public static class GcmClient
    {
        const string ActionRegistration = "com.google.android.c2dm.intent.REGISTRATION";

        /// <summary>
        /// Empty here; Gcm.Client's CheckDevice throws when the device lacks Google's messaging
        /// services.
        /// </summary>
        public static void CheckDevice(Context context)
        {
        }

        public static void CheckManifest(Context context)
        {
        }

        /// <summary>Google answers with a registration id, delivered to the app's receiver.</summary>
        public static void Register(Context context, params string[] senderIds)
        {
            // The sender ids are ignored, and the id is made up locally and delivered at once, not
            // fetched from Google.
            var intent = new Intent(ActionRegistration).PutExtra("registration_id", "APA91b" + Guid.NewGuid().ToString("N"));
            Receiver().OnReceive(context, intent);
        }

        internal static void Deliver(Context context, Intent intent)
        {
            Receiver().OnReceive(context, intent);
        }

        /// <summary>The app's subclass of GcmBroadcastReceiverBase.</summary>
        static BroadcastReceiver Receiver()
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => a.GetTypes())
                .First(t => !t.IsAbstract && IsReceiver(t));
            return (BroadcastReceiver)Activator.CreateInstance(type);
        }

        static bool IsReceiver(Type type)
        {
            for (var t = type.BaseType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(GcmBroadcastReceiverBase<>))
                    return true;
            return false;
        }
    }

    public abstract class GcmBroadcastReceiverBase<TService> : BroadcastReceiver where TService : GcmServiceBase
    {
        public override void OnReceive(Context context, Intent intent)
        {
            AndroidPhone.RunInService(() => ((GcmServiceBase)Activator.CreateInstance(typeof(TService))).HandleIntent(intent));
        }
    }

    public abstract class GcmServiceBase : IntentService
    {
        protected GcmServiceBase(params string[] senderIds)
        {
        }

        internal void HandleIntent(Intent intent) => OnHandleIntent(intent);

        protected override void OnHandleIntent(Intent intent)
        {
            // Registration errors and unregistrations are not told apart here, so OnError and
            // OnUnRegistered are not called from this class.
            if (intent.Action == "com.google.android.c2dm.intent.REGISTRATION")
                OnRegistered(this, intent.Extras.GetString("registration_id"));
            else
                OnMessage(this, intent);
        }

        protected abstract void OnMessage(Context context, Intent intent);
        protected abstract void OnError(Context context, string errorId);
        protected abstract void OnRegistered(Context context, string registrationId);
        protected abstract void OnUnRegistered(Context context, string registrationId);

        protected virtual bool OnRecoverableError(Context context, string errorId)
        {
            return true;
        }
    }
}

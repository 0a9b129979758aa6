/*
 * Receives push messages from Google Cloud Messaging and turns them into in-app alerts or tray
 * notifications. The receiver hands the platform's receive, registration and retry intents to
 * NotificationService. When registration succeeds, the service registers the device with an Azure
 * notification hub under two tags. Initialize must run before Register: the hub is a static field
 * shared by both, and while it is null, OnRegistered and OnUnRegistered skip the hub without any
 * error. Each message's "msg" extra is localized, then shown inside the app if the process is in
 * the foreground, or else posted as a system notification.
 */
using System;
using Android.App;
using Android.Content;
using Android.Util;
using WindowsAzure.Messaging;
using Gcm.Client;
using Java.Net;
using MileageBook.Approval.Forms.Utilities;
using MileageBookApprovalApp;

namespace MileageBook.Approval.Android
{
	/// <summary>
	/// Only senders holding the SEND permission can deliver here, and each filter is limited to the
	/// app's own category.
	/// </summary>
	[BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND", Exported = true)]
	[IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" }, Categories = new[] { "com.dorlera.mileagebook.approval.android" })]
	[IntentFilter(new[] { "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new[] { "com.dorlera.mileagebook.approval.android" })]
	[IntentFilter(new[] { "com.google.android.gcm.intent.RETRY" }, Categories = new[] { "com.dorlera.mileagebook.approval.android" })]
	public class NotificationGcmBoardcastReceiver : GcmBroadcastReceiverBase<NotificationService>
	{
        // The same array is passed to GcmClient.Register and to the service's base constructor, so
        // both work with one set of sender ids.
        public static string[] SENDER_IDS = new string[] { "YOUR_GCM_SENDER_ID" };
    }

    [Service]
	public class NotificationService : GcmServiceBase
	{
        /// <summary>
        /// These are read once, when the type is first used, from the shared NotificationManager
        /// settings.
        /// </summary>
        private static readonly string HubUri = MileageBook.Approval.Forms.Utilities.NotificationManager.ServerUri;
        private static readonly string HubKey = MileageBook.Approval.Forms.Utilities.NotificationManager.ServerKey;
        private static readonly string NotificationHubPath = MileageBook.Approval.Forms.Utilities.NotificationManager.NotificationHubPath;

        /// <summary>
        /// Static, so the hub built in the static Initialize is the one the per-message service
        /// instances use.
        /// </summary>
        private static NotificationHub hub;

        /// <summary>
        /// Initializes the azure notification hub. We need it when a message arrives, so that we can tell the hub it has been delivered.
        /// </summary>
        /// <param name="context">Context.</param>
        public static void Initialize(Context context)
        {
            // Listen access allows registering for messages but not sending them.
            string connectionString = ConnectionString.CreateUsingSharedAccessKeyWithListenAccess(new URI(HubUri), HubKey);
            hub = new NotificationHub(NotificationHubPath, connectionString, context);
        }

        /// <summary>
        /// The device and manifest checks run before the registration request; the outcome later
        /// arrives in OnRegistered.
        /// </summary>
        public static void Register(Context context)
        {
			GcmClient.CheckDevice(context);
			GcmClient.CheckManifest(context);
			GcmClient.Register(context, NotificationGcmBoardcastReceiver.SENDER_IDS);
		}

		public NotificationService() : base(NotificationGcmBoardcastReceiver.SENDER_IDS)
		{

		}

		protected override void OnRegistered(Context context, string registrationId)
		{
            string[] tags = new string[2] {App.AppStorage.LoggedInUser.EmailAddress.Replace(" ", ""), "all" };

            if (hub != null)
            {
                hub.Register(registrationId, tags);
            }

        }

        protected override void OnUnRegistered(Context context, string registrationId)
		{
            if (hub != null)
            {
                hub.Unregister();
            }
        }

        /// <summary>
        /// A "msg" of the form "key.value" is formatted as the localized text for key with value
        /// put in as {0}. For example "claimApproved.42" puts in "42".
        /// </summary>
        protected override void OnMessage(Context context, global::Android.Content.Intent intent)
		{
			// An intent without extras is ignored entirely, so no flag is set and nothing is
			// shown.
			if ((intent != null) && (intent.Extras != null))
			{
				var keys = intent.Extras.KeySet();
                var messageText = "";
                var lockey = "";

                // Without a "msg" key, the text and key stay empty, but the flag and display steps
                // below still run.
                if (keys.Contains("msg"))
                {
                    messageText = intent.Extras.GetString("msg");
                    // The part before the first dot is the key that later decides whether an
                    // in-app alert is allowed; "claimApproved.42" gives "claimApproved".
                    lockey = messageText.Split('.')[0];

                    var localizedService = new MileageBook.Approval.Android.Utilities.LocalizedString_Android();

                    if (messageText.Contains("."))
                    {
                        // Only the first two parts are used, so "a.b.c" puts in "b" and drops
                        // "c".
                        string[] messageParts = messageText.Split('.');

                        // If no string resource matches the key, GetString returns the key itself,
                        // so the format string is then the bare key.
                        messageText = string.Format(localizedService.GetString(messageParts[0]), messageParts[1]);
                    }
                    else
                        messageText = string.Format(localizedService.GetString(messageText));
                }

                // Set for every intent that has extras, whether or not it carried a "msg".
                App.NotificationReceived = true;

                ActivityManager.RunningAppProcessInfo myProcess = new ActivityManager.RunningAppProcessInfo();
                // Fills in this process's importance, which decides below between the in-app alert
                // and the tray.
                ActivityManager.GetMyMemoryState(myProcess);

				// In the foreground the alert is shown inside the app, and only if the message's key
				// allows it. Otherwise a tray notification is posted.
				if (myProcess.Importance == global::Android.App.Importance.Foreground)
				{
                    // The in-app alert is skipped when there is no application context.
                    if (AndroidApplication.GetAppContext() != null)
                    {
                        // check that notification should be displayed inside the app 
                        if (MileageBook.Approval.Forms.Utilities.NotificationManager.ShowNotificationInApp(lockey))
                            App.ShowNotificationAlert(messageText);
                    }
				}
				else
				{
					using (var notificationManager = GetSystemService(Context.NotificationService) as global::Android.App.NotificationManager)
					{
						var uiIntent = new global::Android.Content.Intent(this, typeof(MileageBookApprovalApp.Droid.MainActivity));
						// ClearTop with SingleTop brings back an existing MainActivity instead of
						// stacking a new one.
						uiIntent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
						// Request code 0 with UpdateCurrent reuses one PendingIntent and refreshes
						// its contents each time.
						var pendingIntent = PendingIntent.GetActivity(this, 0, uiIntent, PendingIntentFlags.UpdateCurrent);

                        // add notification channel ie 1 for default since Oreo or Build.VERSION.SdkInt >= BuildVersionCodes.O
                        string channelId = "Approval";
                        // The channel is created only on the first notification; later calls find
                        // it by id.
                        NotificationChannel notificationChannel = notificationManager.GetNotificationChannel(channelId);

                        if (notificationChannel == null)
                        {
                            notificationChannel = new NotificationChannel(channelId, channelId, NotificationImportance.High);
                            notificationChannel.EnableVibration(true);
                            notificationChannel.EnableLights(true);
                            notificationChannel.LockscreenVisibility = NotificationVisibility.Public;
                            notificationManager.CreateNotificationChannel(notificationChannel);
                        }
                        notificationChannel?.Dispose();

                        var appName = "Approval";

                        // Big-text style lets a long message expand beyond the one-line content
                        // text.
                        var builder = new global::Android.Support.V4.App.NotificationCompat.BigTextStyle(new global::Android.Support.V4.App.NotificationCompat.Builder(this, channelId)
									.SetContentIntent(pendingIntent)
									.SetContentTitle(appName)
									.SetContentText(messageText)
									.SetAutoCancel(true)
									.SetSmallIcon(Resource.Mipmap.launcher_Android))
							.BigText(messageText);

						var notification = builder.Build();

						// A fixed id of 0 means each new notification replaces the previous one
						// instead of adding another.
						notificationManager.Notify(0, notification);
					}
				}
			}
		}

		public void DialogOKButtonClicked(object o, DialogClickEventArgs e)
		{

		}

        protected override bool OnRecoverableError(Context context, string errorId)
        {
            return true;
        }

        protected override void OnError(Context context, string errorId)
        {

        }
    }
}

// Stands in for Mono.Android's Android.App: the application and activity classes with their
// lifecycle (driven by AndroidPhone), the manifest attributes, services, the notification manager
// (it records what is posted), pending intents and the activity manager's process importance.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        /// <summary>
        /// The actions are dropped in this stub, whereas Mono.Android keeps them on the attribute
        /// for the generated manifest.
        /// </summary>
        public IntentFilterAttribute(string[] actions)
        {
        }

        public string[] Categories { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        /// <summary>The app's Application object once the phone created it.</summary>
        public static Context Context { get; internal set; }

        internal readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

        public virtual void OnCreate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            Callbacks.Add(callback);
        }

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Activity : ContextWrapper
    {
        public Application Application => Application.Context as Application;
        public Intent Intent { get; set; }

        /// <summary>True between OnResume and OnPause.</summary>
        internal bool IsResumed { get; set; }
        internal bool IsStopped { get; set; }

        void Dispatch(Action<Application.IActivityLifecycleCallbacks> call)
        {
            if (Application != null)
                foreach (var callback in Application.Callbacks.ToArray())
                    call(callback);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnStart()
        {
            Dispatch(c => c.OnActivityStarted(this));
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
            Dispatch(c => c.OnActivityResumed(this));
        }

        protected virtual void OnPause()
        {
            Dispatch(c => c.OnActivityPaused(this));
        }

        protected virtual void OnStop()
        {
            Dispatch(c => c.OnActivityStopped(this));
        }

        protected virtual void OnDestroy()
        {
            Dispatch(c => c.OnActivityDestroyed(this));
        }

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() { IsStopped = false; OnStart(); }
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() { IsResumed = true; OnResume(); }
        internal void PerformPause() { IsResumed = false; OnPause(); }
        internal void PerformStop() { IsStopped = true; OnStop(); }
        internal void PerformDestroy() => OnDestroy();

        /// <summary>The back key: by default the activity finishes.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void Finish()
        {
            AndroidPhone.FinishActivity(this);
        }

        public bool MoveTaskToBack(bool nonRoot)
        {
            AndroidPhone.MoveToBackground();
            // nonRoot is ignored and true is always returned here, whereas Android returns false
            // when nonRoot is false and the activity is not the root of its task.
            return true;
        }
    }

    public class Service : ContextWrapper
    {
    }

    public abstract class IntentService : Service
    {
        protected IntentService()
        {
        }

        protected abstract void OnHandleIntent(Intent intent);
    }

    public enum NotificationImportance
    {
        High = 4
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The name and importance are ignored in this stub, whereas Android's channel keeps both
        /// and reports them back through its getters.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }
        public NotificationVisibility LockscreenVisibility { get; set; }

        /// <summary>
        /// Vibration and lights settings are not stored in this stub, unlike Android's channel.
        /// </summary>
        public void EnableVibration(bool vibration)
        {
        }

        public void EnableLights(bool lights)
        {
        }
    }

    /// <summary>The system's notification service: channels are kept, posts are recorded.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (channels)
                return channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // A channel whose id is already registered is left as it was here, whereas Android
            // updates the existing channel's name and description.
            lock (channels)
                if (!channels.ContainsKey(channel.Id))
                    channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            AndroidPhone.RecordNotification(id, notification);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent, PendingIntentFlags flags)
        {
            Intent = intent;
            Flags = flags;
        }

        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }

        /// <summary>
        /// The context and request code are ignored and every call gives a new object, whereas
        /// Android hands back the existing pending intent when one matches the same intent and
        /// request code.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, flags);
        }
    }

    public enum Importance
    {
        Foreground = 100,
        Background = 400,
        Empty = 500
    }

    public class ActivityManager : Java.Lang.Object
    {
        /// <summary>Foreground while an activity of the app is resumed, Background otherwise.</summary>
        public static void GetMyMemoryState(RunningAppProcessInfo outState)
        {
            var current = AndroidPhone.CurrentActivity;
            outState.Importance = current != null && current.IsResumed ? Importance.Foreground : Importance.Background;
        }

        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public Importance Importance { get; set; } = Importance.Empty;
        }
    }
}

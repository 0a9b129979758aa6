// The device driver of the Android stand-in (not part of Android): the phone program drives the
// app through it. It owns the one main thread, the activity stack with its lifecycle, the open
// dialogs and what the app handed to the system (notifications, started intents).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.Content;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    public static class AndroidPhone
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static Thread mainThread;
        static bool running;
        static int servicesRunning;
        static DateTime lastBusy = DateTime.UtcNow;

        static readonly List<Activity> activities = new List<Activity>();
        static readonly List<object> dialogs = new List<object>();
        static readonly List<(int Id, string Title, string Text)> notifications = new List<(int, string, string)>();
        static readonly List<Intent> intents = new List<Intent>();
        static readonly NotificationManager notificationManager = new NotificationManager();
        static volatile bool online = true;

        /// <summary>The renderer made for each element of the shown pages.</summary>
        internal static readonly Dictionary<VisualElement, IVisualElementRenderer> Renderers = new Dictionary<VisualElement, IVisualElementRenderer>();

        /// <summary>Unhandled exceptions of work run on the main thread or in a service.</summary>
        public static List<Exception> Errors { get; } = new List<Exception>();

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => AndroidPhone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Starts the main thread; its SynchronizationContext posts to its queue.</summary>
        public static void Start()
        {
            lock (gate)
            {
                if (mainThread != null)
                    return;
                mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
                mainThread.Start();
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            while (true)
            {
                Action action;
                lock (gate)
                {
                    while (queue.Count == 0)
                        Monitor.Wait(gate);
                    action = queue.Dequeue();
                    running = true;
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Report(e);
                }
                finally
                {
                    lock (gate)
                    {
                        running = false;
                        lastBusy = DateTime.UtcNow;
                    }
                }
            }
        }

        internal static bool IsMainThread => Thread.CurrentThread == mainThread;

        internal static void Post(Action action)
        {
            Start();
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        static void Report(Exception e)
        {
            Console.Error.WriteLine(e);
            lock (Errors)
                Errors.Add(e);
        }

        /// <summary>Runs the action on the main thread and waits for it; its exception is rethrown here.</summary>
        public static void Run(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Waits until the main queue has been empty, and no service work has run, for a quiet
        /// period, or until max has passed.
        /// </summary>
        public static void RunUntilIdle(TimeSpan max)
        {
            if (IsMainThread)
                throw new InvalidOperationException("RunUntilIdle waits for the main thread and can't be called on it.");
            var quiet = TimeSpan.FromMilliseconds(300);
            var deadline = DateTime.UtcNow + max;
            while (DateTime.UtcNow < deadline)
            {
                lock (gate)
                {
                    if (queue.Count == 0 && !running && servicesRunning == 0 && DateTime.UtcNow - lastBusy >= quiet)
                        return;
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>Runs work of a service (push callbacks) on its own thread, as an IntentService does.</summary>
        internal static void RunInService(Action action)
        {
            lock (gate)
                servicesRunning++;
            new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Report(e);
                }
                finally
                {
                    lock (gate)
                    {
                        servicesRunning--;
                        lastBusy = DateTime.UtcNow;
                    }
                }
            }) { IsBackground = true, Name = "service" }.Start();
        }

        /// <summary>
        /// Creates the app's [Application] class and calls OnCreate, then starts its main launcher
        /// activity, as Android does when the app's icon is tapped.
        /// </summary>
        public static void Launch(Assembly app)
        {
            Run(() =>
            {
                var types = app.GetTypes();
                var applicationType = types.Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                var application = (Application)Activator.CreateInstance(applicationType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                Application.Context = application;
                application.OnCreate();
                var launcher = types.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                StartNow(launcher, new Intent(application, launcher) { Action = "android.intent.action.MAIN" });
            });
        }

        public static Activity CurrentActivity
        {
            get
            {
                lock (activities)
                    return activities.LastOrDefault();
            }
        }

        /// <summary>Context.StartActivity(Type): the start is queued, as on Android.</summary>
        internal static void StartActivity(Type type, Intent intent)
        {
            Post(() => StartNow(type, intent));
        }

        static void StartNow(Type type, Intent intent)
        {
            var previous = CurrentActivity;
            if (previous != null && previous.IsResumed)
                previous.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            lock (activities)
                activities.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            if (previous != null)
            {
                if (!previous.IsStopped)
                    previous.PerformStop();
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    Destroy(previous);
            }
        }

        static void Destroy(Activity activity)
        {
            lock (activities)
                activities.Remove(activity);
            activity.PerformDestroy();
        }

        /// <summary>Activity.Finish: the activity goes, the one below it comes back.</summary>
        internal static void FinishActivity(Activity activity)
        {
            Post(() =>
            {
                if (!activities.Contains(activity))
                    return;
                bool wasTop = activity == CurrentActivity;
                if (activity.IsResumed)
                    activity.PerformPause();
                lock (activities)
                    activities.Remove(activity);
                var next = CurrentActivity;
                if (wasTop && next != null && next.IsStopped)
                {
                    next.PerformRestart();
                    next.PerformStart();
                    next.PerformResume();
                }
                if (!activity.IsStopped)
                    activity.PerformStop();
                activity.PerformDestroy();
            });
        }

        internal static void MoveToBackground()
        {
            var activity = CurrentActivity;
            if (activity == null)
                return;
            if (activity.IsResumed)
                activity.PerformPause();
            if (!activity.IsStopped)
                activity.PerformStop();
        }

        /// <summary>The back key.</summary>
        public static void Back()
        {
            Run(() =>
            {
                object dialog;
                lock (dialogs)
                {
                    dialog = dialogs.LastOrDefault();
                    dialogs.Remove(dialog);
                }
                // An open dialog is cancelled by the back key; otherwise the activity gets it.
                if (dialog is AlertArguments alert)
                    alert.SetResult(false);
                else if (dialog is ActionSheetArguments sheet)
                    sheet.SetResult(sheet.Cancel);
                else
                    CurrentActivity?.OnBackPressed();
            });
        }

        /// <summary>The home key: the app goes to the background.</summary>
        public static void Home()
        {
            Run(MoveToBackground);
        }

        /// <summary>The app is brought back to the foreground.</summary>
        public static void Resume()
        {
            Run(() =>
            {
                var activity = CurrentActivity;
                if (activity == null || !activity.IsStopped)
                    return;
                activity.PerformRestart();
                activity.PerformStart();
                activity.PerformResume();
            });
        }

        /// <summary>Whether the phone has internet access (what Xamarin.Essentials.Connectivity reports).</summary>
        public static bool Online
        {
            get => online;
            set => online = value;
        }

        internal static Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case Context.NotificationService:
                    return notificationManager;
                case Context.WindowService:
                    return new Android.Views.WindowManager();
                default:
                    return null;
            }
        }

        public static IReadOnlyList<(int Id, string Title, string Text)> PostedNotifications
        {
            get
            {
                lock (notifications)
                    return notifications.ToArray();
            }
        }

        internal static void RecordNotification(int id, Notification notification)
        {
            lock (notifications)
                notifications.Add((id, notification.Title, notification.Text));
        }

        public static IReadOnlyList<Intent> StartedIntents
        {
            get
            {
                lock (intents)
                    return intents.ToArray();
            }
        }

        internal static void RecordIntent(Intent intent)
        {
            lock (intents)
                intents.Add(intent);
        }

        /// <summary>The push service delivers a message to the app's GCM service.</summary>
        public static void Push(string message)
        {
            var intent = new Intent("com.google.android.c2dm.intent.RECEIVE").PutExtra("msg", message);
            Gcm.Client.GcmClient.Deliver(Application.Context, intent);
        }

        /// <summary>This device's registration with the notification hub (id and tags), or null.</summary>
        public static WindowsAzure.Messaging.Registration HubRegistration => WindowsAzure.Messaging.NotificationHub.Current;

        /// <summary>The dialog open now, if it is an alert.</summary>
        public static AlertArguments OpenAlert
        {
            get
            {
                lock (dialogs)
                    return dialogs.LastOrDefault() as AlertArguments;
            }
        }

        /// <summary>The dialog open now, if it is an action sheet.</summary>
        public static ActionSheetArguments OpenActionSheet
        {
            get
            {
                lock (dialogs)
                    return dialogs.LastOrDefault() as ActionSheetArguments;
            }
        }

        internal static void OpenDialog(object arguments)
        {
            lock (dialogs)
                dialogs.Add(arguments);
        }

        /// <summary>Taps the button with that text on the open dialog, which closes it.</summary>
        public static void Answer(string button)
        {
            Run(() =>
            {
                object dialog;
                lock (dialogs)
                    dialog = dialogs.LastOrDefault() ?? throw new InvalidOperationException("No dialog is open.");
                if (dialog is AlertArguments alert)
                {
                    if (button != alert.Accept && button != alert.Cancel)
                        throw new ArgumentException($"The alert has no button '{button}'.");
                    lock (dialogs)
                        dialogs.Remove(dialog);
                    alert.SetResult(button == alert.Accept);
                }
                else if (dialog is ActionSheetArguments sheet)
                {
                    if (button != sheet.Cancel && button != sheet.Destruction && !(sheet.Buttons?.Contains(button) ?? false))
                        throw new ArgumentException($"The action sheet has no button '{button}'.");
                    lock (dialogs)
                        dialogs.Remove(dialog);
                    sheet.SetResult(button);
                }
            });
        }

        /// <summary>The renderer made for that element of a shown page, or null.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement e)
        {
            IVisualElementRenderer renderer = null;
            Run(() => Renderers.TryGetValue(e, out renderer));
            return renderer;
        }

        /// <summary>The element gains or loses focus, as when the user enters or leaves it.</summary>
        public static void Focus(VisualElement e, bool focused)
        {
            Run(() => e.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused));
        }
    }
}

// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that hosts the
// Forms application, passing it the activity's lifecycle and the back key.
namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        AppCompat.Platform platform;
        bool started;
        bool asleep;

        /// <summary>Makes the application the current one and shows its main page.</summary>
        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new System.ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
            platform?.Dispose();
            platform = new AppCompat.Platform(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started && application != null)
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (application != null)
            {
                asleep = true;
                application.SendSleep();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (asleep && application != null)
            {
                asleep = false;
                application.SendResume();
            }
        }

        protected override void OnDestroy()
        {
            platform?.Dispose();
            platform = null;
            base.OnDestroy();
        }

        /// <summary>
        /// The shown page gets the back key first; if it doesn't handle it, the top modal page or
        /// navigation page pops, and with nothing to pop the app goes to the background.
        /// </summary>
        public override void OnBackPressed()
        {
            if (platform != null && platform.HandleBackPressed())
                return;
            MoveTaskToBack(true);
        }
    }
}

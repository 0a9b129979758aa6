/*
 * Launcher activity that shows the splash theme and immediately starts MainActivity. NoHistory
 * keeps it off the back stack, so pressing back from the main screen does not return to the
 * splash.
 */
using Android.App;
using Android.OS;

namespace MileageBook.Approval.Android
{
    [Activity(Label = "Approval", MainLauncher = true, NoHistory = true, Theme = "@style/Theme.Splash", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    class SplashActivity : Activity
    {

        protected override void OnCreate(Bundle savedInstanceState)
        {
			base.OnCreate(savedInstanceState);
			
			// Start Main Activity
            StartActivity(typeof(MileageBookApprovalApp.Droid.MainActivity));
		}

    }
}

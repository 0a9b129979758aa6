/*
 * Starts the shared Xamarin.Forms app inside this Android activity: Forms is initialized first,
 * then the Android implementations of the shared platform services are registered with
 * DependencyService, and only then is App loaded. That order lets the login page, and everything
 * after it, resolve these services from the start.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms;
using MileageBook.Approval.Android.Renderer;
using MileageBook.Approval.Android.Utilities;

namespace MileageBookApprovalApp.Droid
{
    /// <summary>
    /// The app's start on Android, started by the splash screen.
    /// </summary>
    [Activity(Label = "Approval", Icon = "@mipmap/launcher_Android", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Forms is initialized with this activity before DependencyService or any page is
            // used, since App's constructor builds the login page.
            global::Xamarin.Forms.Forms.Init(this, bundle);

            // The platform services without an [assembly: Dependency] attribute.
            DependencyService.Register<AppStoreManager_Android>();
            DependencyService.Register<AppVersion_Android>();
            DependencyService.Register<Authenticator_Android>();
            DependencyService.Register<BadgeManager_Android>();
            DependencyService.Register<DatabasePath_Android>();
            DependencyService.Register<DeviceInfo_Android>();
            DependencyService.Register<LocalizedString_Android>();
            DependencyService.Register<LoggedInNotificationManager_Android>();
            DependencyService.Register<NetworkManager_Android>();
            DependencyService.Register<NotificationManager_Android>();
            DependencyService.Register<BaseUrl_Android>();

            // App opens on the login form, and every registration above is already in place when
            // it is created.
            LoadApplication(new App());
        }
    }
}

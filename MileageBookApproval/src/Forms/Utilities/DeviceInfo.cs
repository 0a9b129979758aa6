/*
 * A static facade over the platform's IDeviceInfo service for OS details, model, manufacturer,
 * biometric support and the iPhone X check. Each method looks up the service through
 * DependencyService on every call and returns its answer unchanged, with nothing cached here.
 * AppVersion is the exception: it goes through the AppVersion class and its IAppVersion service
 * instead. AppDevice.IsiPhoneX reads its value from IsiPhoneX here.
 */
namespace MileageBook.Approval.Forms.Utilities
{
    public static class DeviceInfo
    {
        public static string OS()
        {
            return Xamarin.Forms.DependencyService.Get<IDeviceInfo>().OS();
        }
        public static string OSCodeName()
        {
            return Xamarin.Forms.DependencyService.Get<IDeviceInfo>().OSCodeName();
        }
        public static string OSSDK()
        {
            return Xamarin.Forms.DependencyService.Get<IDeviceInfo>().OSSDK();
        }

        public static string OSVersion()
        {
            return Xamarin.Forms.DependencyService.Get<IDeviceInfo>().OSVersion();
        }
        public static string Model()
        {
            return Xamarin.Forms.DependencyService.Get<IDeviceInfo>().Model();
        }

        public static string Manufacturer()
        {
            return Xamarin.Forms.DependencyService.Get<IDeviceInfo>().Manufacturer();
        }
        public static string AppVersion()
        {
            // Reads IAppVersion through AppVersion, not IDeviceInfo.
            return (Utilities.AppVersion.GetAppVersion());
        }

        public static bool SupportsFingerprint()
        {
            return Xamarin.Forms.DependencyService.Get<IDeviceInfo>().SupportsFingerprint();
        }
        public static bool SupportsFaceRecognition()
        {
            return Xamarin.Forms.DependencyService.Get<IDeviceInfo>().SupportsFaceRecognition();
        }
        public static bool IsiPhoneX()
        {
            return Xamarin.Forms.DependencyService.Get<IDeviceInfo>().IsiPhoneX();
        }
        public static string MileageBookAppStoreLink()
        {
            return Xamarin.Forms.DependencyService.Get<IDeviceInfo>().MileageBookAppStoreLink();
        }

    }
}

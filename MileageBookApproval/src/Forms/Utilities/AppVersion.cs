/*
 * Returns the app version string from the platform's IAppVersion service.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Utilities
{
    public class AppVersion
    {
        public static string GetAppVersion()
        {
            return DependencyService.Get<IAppVersion>().GetAppVersion();
        }

    }
}

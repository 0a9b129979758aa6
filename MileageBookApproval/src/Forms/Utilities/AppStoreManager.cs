/*
 * Forwards the request to open the app to the platform's IAppStoreManager service.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Utilities
{
    class AppStoreManager
    {

        public static void OpenMileageBookApp()
        {
            DependencyService.Get<IAppStoreManager>().OpenMileageBookApp();
        }

    }
}

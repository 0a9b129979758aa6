/*
 * Tells the platform's ILoggedInNotificationManager whether a user is logged in.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Utilities
{
    class LoggedInNotificationManager
    {
        public static void LoggedIn(bool userLoggedIn)
        {
            DependencyService.Get<ILoggedInNotificationManager>().LoggedIn(userLoggedIn);
        }
    }
}

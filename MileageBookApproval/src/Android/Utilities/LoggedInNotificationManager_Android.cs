/*
 * Android version of ILoggedInNotificationManager; LoggedIn does nothing with either value.
 */
using MileageBook.Approval.Forms.Utilities;

namespace MileageBook.Approval.Android.Utilities
{
    class LoggedInNotificationManager_Android : ILoggedInNotificationManager
    {
        public void LoggedIn(bool userLoggedIn)
        {

        }
    }
}

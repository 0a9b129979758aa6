/*
 * Declares a platform call that reports whether the user is logged in.
 */
namespace MileageBook.Approval.Forms.Utilities
{
    interface ILoggedInNotificationManager
    {
        void LoggedIn(bool userLoggedIn);
    }
}

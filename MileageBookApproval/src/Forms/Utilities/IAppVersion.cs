/*
 * Declares a platform call that returns the app version as a string.
 */
namespace MileageBook.Approval.Forms.Utilities
{
    public interface IAppVersion 
    {
        string GetAppVersion();
    }
}

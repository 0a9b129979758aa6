/*
 * Declares one platform call, OpenMileageBookApp, which returns no result.
 */
namespace MileageBook.Approval.Forms.Utilities
{
    interface IAppStoreManager
    {
        void OpenMileageBookApp();
    }
}

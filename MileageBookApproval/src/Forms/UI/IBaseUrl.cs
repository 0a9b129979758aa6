/*
 * Platform hook that returns the base URL for locally packaged content.
 */
namespace MileageBook.Approval.Forms.UI
{
    public interface IBaseUrl
    {
        string Get();
    }
}

/*
 * Declares a lookup that returns a localized string for a resource id.
 */
namespace MileageBook.Approval.Forms.Utilities
{
    public interface ILocalizedString
    {
        string GetString(string resid);
    }
}

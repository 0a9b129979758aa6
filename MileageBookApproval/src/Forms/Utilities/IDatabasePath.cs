/*
 * Declares a platform call that returns the database file path.
 */
namespace MileageBook.Approval.Forms.Utilities
{
    public interface IDatabasePath
    {
        string GetPath();
    }
}

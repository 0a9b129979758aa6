/*
 * Returns the database file path from the platform's IDatabasePath service.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Utilities
{
    public static class DatabasePath
    {

        public static string GetDatabasePath()
        {
            return DependencyService.Get<IDatabasePath>().GetPath();
        }
    }
}

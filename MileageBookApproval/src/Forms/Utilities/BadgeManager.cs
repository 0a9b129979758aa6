/*
 * Passes the badge number to the platform's IBadgeManager service to show.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Utilities
{
    class BadgeManager
    {

        public static void UpdateBadge(int badgeNumber)
        {
            DependencyService.Get<IBadgeManager>().UpdateBadge(badgeNumber);
        }

    }
}

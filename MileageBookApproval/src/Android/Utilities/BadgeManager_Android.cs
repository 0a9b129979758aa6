/*
 * Android version of IBadgeManager; UpdateBadge does nothing here.
 */
using MileageBook.Approval.Forms.Utilities;

namespace MileageBook.Approval.Android.Utilities
{
    class BadgeManager_Android : IBadgeManager
    {
        public void UpdateBadge(int badgeNumber)
        {

        }
    }
}

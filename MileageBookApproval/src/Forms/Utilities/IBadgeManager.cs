/*
 * Declares a platform call that sets the badge to a given number.
 */
namespace MileageBook.Approval.Forms.Utilities
{
    interface IBadgeManager
    {
        void UpdateBadge(int badgeNumber);
    }
}

/*
 * Looks up localized strings by resource id through the platform's ILocalizedString service.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Utilities
{
    class LocalizationManager
    {

        public static string GetString(string resid)
        {
            return DependencyService.Get<ILocalizedString>().GetString(resid);
        }

        public static string GetLabelString(string resid)
        {
            // For field labels: if the resource text is Name, the result is Name:.
            return GetString(resid) + ":";
        }

    }
}

/*
 * Asks the platform's INetworkManager service whether any network, or Wi-Fi in particular, is
 * available.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Utilities
{
    public static class NetworkManager
    {

        public static bool IsNetworkAvailable()
        {
            return DependencyService.Get<INetworkManager>().IsNetworkAvailable();
        }

        public static bool IsWifiAvailable()
        {
            return DependencyService.Get<INetworkManager>().IsWifiAvailable();
        }
    }
}

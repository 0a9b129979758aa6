/*
 * Declares platform checks for any network connection and for Wi-Fi.
 */
namespace MileageBook.Approval.Forms.Utilities
{
    public interface INetworkManager
    {
        bool IsNetworkAvailable();
        bool IsWifiAvailable();
    }
}

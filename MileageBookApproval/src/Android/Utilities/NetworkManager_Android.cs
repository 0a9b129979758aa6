/*
 * Answers connectivity questions through Xamarin.Essentials. A network counts as available only
 * when access is full internet, so local-only or constrained access returns false. Wi-Fi counts
 * when WiFi is among the active connection profiles, whether or not it reaches the internet.
 */
using System;
using Xamarin.Essentials;
using MileageBook.Approval.Forms.Utilities;
using Plugin.CurrentActivity;
using System.Linq;

namespace MileageBook.Approval.Android.Utilities
{
    public class NetworkManager_Android : INetworkManager
    {
        public bool IsNetworkAvailable()
        {
            var hasConnection = false;
            if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
            {
                hasConnection = true;
            }
            return hasConnection;
        }

        public bool IsWifiAvailable()
        {
            var hasWifi = false;
            var connProfiles = Connectivity.ConnectionProfiles;
            if (connProfiles.Contains(Xamarin.Essentials.ConnectionProfile.WiFi))
            {
                hasWifi = true;
            }
            return hasWifi;
        }

    }
}

// Stands in for Xamarin.Essentials' Connectivity: the network state is the phone's
// (AndroidPhone.Online), reached over WiFi.
using System.Collections.Generic;
using Android.App;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None = 1,
        Internet = 4
    }

    public enum ConnectionProfile
    {
        WiFi = 4
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => AndroidPhone.Online ? NetworkAccess.Internet : NetworkAccess.None;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles => AndroidPhone.Online ? new[] { ConnectionProfile.WiFi } : new ConnectionProfile[0];
    }
}

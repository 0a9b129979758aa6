// Stands in for Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes: events are neither
// kept nor sent.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// Drops the event; App Center's Analytics queues it and sends it.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
        }

        public static Task<bool> IsEnabledAsync()
        {
            return Task.FromResult(true);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static Task<bool> IsEnabledAsync()
        {
            return Task.FromResult(true);
        }
    }
}

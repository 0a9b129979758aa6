// Stands in for Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes: events are kept here,
// nothing is sent.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static readonly List<(string Name, IDictionary<string, string> Properties)> events = new List<(string, IDictionary<string, string>)>();

        /// <summary>The events tracked so far, oldest first.</summary>
        public static IReadOnlyList<(string Name, IDictionary<string, string> Properties)> TrackedEvents
        {
            get { lock (events) return events.ToArray(); }
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (events)
                events.Add((name, properties == null ? null : new Dictionary<string, string>(properties)));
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

// Stands in for Mono.Android's Android.OS: Bundle (a key/value map) and Build (this device).
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// A new bundle on each read; Android shares one Bundle.EMPTY.
        /// </summary>
        public static Bundle Empty => new Bundle();

        public ICollection<string> KeySet()
        {
            return new List<string>(values.Keys);
        }

        public string GetString(string key)
        {
            return values.TryGetValue(key, out var value) ? value as string : null;
        }

        public void PutString(string key, string value)
        {
            values[key] = value;
        }
    }

    public enum BuildVersionCodes
    {
        P = 28
    }

    /// <summary>
    /// Fixed values here; on Android these describe the running device.
    /// </summary>
    public static class Build
    {
        public static string Manufacturer => "Stand-in";
        public static string Model => "Stand-in phone";

        public static class VERSION
        {
            public static string Codename => "REL";
            public static string Release => "9";
            public static string Sdk => ((int)SdkInt).ToString();
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }
}

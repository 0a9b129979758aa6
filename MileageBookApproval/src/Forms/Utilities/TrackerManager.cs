/*
 * Sends App Center Analytics events. Each event carries the logged-in user's email and the app
 * version, which GetEventProperties builds fresh on every call. The two-argument Track adds one
 * extra property to that set. The private helpers block on the SDK's IsEnabledAsync calls and
 * report false if those calls throw.
 */
using System;
using Microsoft.AppCenter.Analytics;
using MileageBookApprovalApp;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

namespace MileageBook.Approval.Forms.Utilities
{
    public class TrackerManager
    {
        /// <summary>
        /// Returns a constant true, so the early returns in both Track overloads are never taken.
        /// </summary>
        static bool UseTracking()
        {
            return true;
        }
        public static void Track(string identifier, string key, string value)
        {
            if (!UseTracking())
            {
                return;
            }

            Dictionary<string, string> properties = GetEventProperties();
            // Add throws ArgumentException when the key is Login or AppVersion, because those keys
            // are already present.
            properties.Add(key, value);

            Analytics.TrackEvent(identifier, properties);
        }

        private static bool IsEventTrackingEnabled()
        {
            try
            {
                System.Threading.Tasks.Task<bool> task = Analytics.IsEnabledAsync();
                // Wait blocks until the task completes, and a failure inside it is caught below
                // and reported as false.
                task.Wait();
                return task.Result;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool IsCrashTrackingEnabled()
        {
            try
            {
                System.Threading.Tasks.Task<bool> task = Crashes.IsEnabledAsync();
                task.Wait();
                return task.Result;
            }
            catch (Exception)
            {
                return false;
            }
        }


        public static void Track(string identifier)
        {
            if (!UseTracking())
            {
                return;
            }

            Analytics.TrackEvent(identifier, GetEventProperties());
        }

        private static Dictionary<string, string> GetEventProperties()
        {
            var properties = new Dictionary<string, string>();
            // Reads the current user on every call, so each event records whoever is logged in at
            // that moment.
            properties.Add("Login", App.AppStorage.LoggedInUser.EmailAddress);
            properties.Add("AppVersion", AppVersion.GetAppVersion());

            return properties;
        }

    }
}

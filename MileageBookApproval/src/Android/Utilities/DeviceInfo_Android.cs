/*
 * Reports device details for the shared code. OS version, SDK level, model and manufacturer come
 * from Build. Fingerprint, face recognition and iPhone X checks always return false, and the OS
 * name is always "Android".
 */
using MileageBook.Approval.Forms.Utilities;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Plugin.CurrentActivity;

namespace MileageBook.Approval.Android.Utilities
{
    public class DeviceInfo_Android : IDeviceInfo
    {
        public bool SupportsFingerprint()
        {
            return false;
        }

        public string OS()
        {
            return "Android";
        }

        public string OSCodeName()
        {
            // On release builds Android reports "REL" here, not a code name.
            return Build.VERSION.Codename;
        }

		public string OSSDK()
		{
			// The API level as a string, for example "28".
			return Build.VERSION.Sdk;
		}

		public string OSVersion()
        {
            return Build.VERSION.Release;
        }

        public string Model()
        {
            return Build.Model;
        }

        public string Manufacturer()
        {
            return Build.Manufacturer;
        }

        public string MileageBookAppStoreLink()
        {
            return "market://details?id=com.DorleRa.MileageBook.Android";
        }

        public bool SupportsFaceRecognition()
        {
            return false;
        }

        public bool IsiPhoneX()
        {
            return false;
        }


    }
}

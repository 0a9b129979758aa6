/*
 * Declares platform queries for operating system details, device model and manufacturer,
 * fingerprint and face support, a store link, and an iPhone X check.
 */
namespace MileageBook.Approval.Forms.Utilities
{
    public interface IDeviceInfo
    {
        string OS();
        string OSCodeName();
        string OSSDK();
        string OSVersion();
        string Model();
        string Manufacturer();
        bool SupportsFingerprint();
        bool SupportsFaceRecognition();
        string MileageBookAppStoreLink();
        bool IsiPhoneX();
    }
}

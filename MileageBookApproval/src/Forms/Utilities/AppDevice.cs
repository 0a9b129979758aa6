/*
 * Chooses a value by the running platform and exposes the iPhone X check from DeviceInfo.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Utilities
{
    public class AppDevice
    {
        public static T OnPlatform<T> (T iOS, T Android, T WinPhone)
        {

            switch (Device.RuntimePlatform) {
                case Device.iOS:
					return iOS;
				case Device.Android:
					return Android;
            }
            // Any platform other than iOS and Android gets the iOS value.
            return iOS;
        }

        public static bool IsiPhoneX
        {
            get {
                return DeviceInfo.IsiPhoneX();
            }
        }
    }
}

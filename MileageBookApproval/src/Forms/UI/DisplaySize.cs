/*
 * Reports the screen size in whole units, from the platform's IDisplaySize service or, in the
 * designer, a fixed 320 by 640.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileageBook.Approval.Forms.UI
{
    public class DisplaySize
    {
        public static int Width
        {
            get
            {
                // The cast to int truncates any fraction, so a width of 320.7 is reported as 320.
                return (int)GetDisplaySize().Width;
            }
        }

        public static int Height
        {
            get
            {
                return (int)GetDisplaySize().Height;
            }
        }
        public static Size GetDisplaySize()
        {
			//If Design mode is not enabled
			if (!DesignMode.IsDesignModeEnabled) {
				return DependencyService.Get<IDisplaySize>().GetDisplaySize();
			}

			//Design mode is active.
			return new Size(320, 640);
        }
    }
}

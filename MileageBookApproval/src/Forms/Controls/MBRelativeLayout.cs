/*
 * Provides a full-screen relative layout that republishes swipe gestures through its Swipe event
 * when OnSwipe is called.
 */
using Xamarin.Forms;

using MileageBook.Approval.Forms.Utilities;
using MileageBook.Approval.Forms.UI;

namespace MileageBook.Approval.Forms.Controls
{
	public class MBRelativeLayout : RelativeLayout
	{
		public MBRelativeLayout()
		{
			WidthRequest = DisplaySize.Width;
			HeightRequest = DisplaySize.Height;
			// The top padding is 20 only for the first OnPlatform value when not on iPhone X, and
			// 0 otherwise.
			Padding = new Thickness(0, AppDevice.OnPlatform((AppDevice.IsiPhoneX ? 0 : 20), 0, 0), 0, 0);
			VerticalOptions = LayoutOptions.Start;
		}

		public event GestureEventHandler Swipe;

		public void OnSwipe(SwipeEventArgs e)
		{
			if (Swipe != null)
				Swipe(this, e);
		}
	}
}

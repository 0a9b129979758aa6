/*
 * Provides a vertical stack with no spacing that raises Swipe from OnSwipe, and declares the
 * direction enum and handler delegate used with SwipeEventArgs.
 */
using Xamarin.Forms;

using MileageBook.Approval.Forms.Utilities;
using MileageBook.Approval.Forms.UI;

namespace MileageBook.Approval.Forms.Controls
{
	public class MBStackLayout : StackLayout
	{
		public MBStackLayout()
		{
			Spacing = 0;
			Orientation = StackOrientation.Vertical;
		}

		public event GestureEventHandler Swipe;

		public void OnSwipe(SwipeEventArgs e)
		{
			// Does nothing when no handler is attached.
			if (Swipe != null)
				Swipe(this, e);
		}
	}

    public enum SwipeDirection
    {
        SwipeLeftToRight,
        SwipeRightToLeft,
        Down
    }

    public delegate void GestureEventHandler(object sender, SwipeEventArgs e);
}

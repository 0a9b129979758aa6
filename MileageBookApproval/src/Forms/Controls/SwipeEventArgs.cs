/*
 * Event data that carries the swipe direction passed to Swipe handlers.
 */
using System;

namespace MileageBook.Approval.Forms.Controls
{
	public class SwipeEventArgs : EventArgs
	{
		public SwipeDirection Direction { get; set; }

		public SwipeEventArgs(SwipeDirection direction)
		{
			Direction = direction;
		}
	}
}

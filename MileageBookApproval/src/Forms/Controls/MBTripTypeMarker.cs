/*
 * Shows the trip type bullet as a fixed-size square image, sized by UIConstants and fitted without
 * cropping.
 */
using Xamarin.Forms;

using MileageBook.Approval.Forms.UI;
using MileageBook.Approval.Forms.Utilities;

namespace MileageBook.Approval.Forms.Controls
{
	public class MBTripTypeMarker : Image
	{
		public MBTripTypeMarker()
		{
			Source = ImageSources.TripTypeBullet;
			WidthRequest = UIConstants.TripTypeBulletSize;
			HeightRequest = UIConstants.TripTypeBulletSize;
			Aspect = Aspect.AspectFit;
		}
	}
}

/*
 * A report variant of the trip icon row: it runs the base setup and then adds spacing of 10, a
 * fixed height of 35 on every platform, and centered, top-aligned icons with a bottom margin of
 * 20.
 */
using MileageBook.Approval.Forms.Data;
using MileageBook.Approval.Forms.Utilities;
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    internal class ReportIconStackLayout : TripIconStackLayout
    {
        public ReportIconStackLayout()
        {
           
        }
        protected override void Init()
        {
            // Must run first, because the base Init creates the gpsImage and manuallyImage that
            // are adjusted below.
            base.Init();
            Spacing = 10;
            MinimumHeightRequest = HeightRequest = AppDevice.OnPlatform(35, 35, 35);
            gpsImage.Margin = new Thickness(0, 0, 0, 20);
            gpsImage.HorizontalOptions = LayoutOptions.Center;
            gpsImage.VerticalOptions = LayoutOptions.StartAndExpand;

            manuallyImage.Margin = new Thickness(0, 0, 0, 20);
            manuallyImage.HorizontalOptions = LayoutOptions.Center;
            manuallyImage.VerticalOptions = LayoutOptions.StartAndExpand;
        }

    }
}

using MileageBook.Approval.Forms.Data;
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    /// <summary>
    /// This class creates the GPS icon as a standard XF image.  It is not meant to bind to the View Model
    /// for IsManual or IsAuto since those can be affected depending what the user selected.  These image visibility 
    /// properties need to be set dynamically since they are off the Viewmodel and not the model on the database
    /// </summary>
    internal class MBIconGPS : Image
    {
        /// <summary>
        /// GPS icon at a fixed 30 by 30 size; whether it shows is decided by whoever owns it, not
        /// by binding here.
        /// </summary>
        public MBIconGPS()
        {
            HorizontalOptions = LayoutOptions.StartAndExpand;
            VerticalOptions = LayoutOptions.CenterAndExpand;
            Source = "icon_auto.png";
            HeightRequest = WidthRequest = MinimumHeightRequest = MinimumWidthRequest = 30;
        }
    }
}

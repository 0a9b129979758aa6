/*
 * A transparent, shadowless frame with a grey rounded border that lets touches pass through to the
 * views beneath it.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    public class MBFrameBorder : Frame
    {

        public MBFrameBorder()
        {
            BorderColor = Color.FromRgb(149, 152, 154);
            CornerRadius = 3;
            WidthRequest = 1;
            BackgroundColor = Color.Transparent;
            HasShadow = false;
            InputTransparent = true;
        }
    }
}

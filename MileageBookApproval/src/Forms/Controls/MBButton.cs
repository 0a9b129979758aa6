/*
 * A fixed 160 by 50 button with a white background, blue text and a thin blue rounded border, at
 * the shared default text size.
 */
using MileageBook.Approval.Forms.UI;
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    public class MBButton : Button
    {

        public MBButton()
        {
            WidthRequest = 160;
            HeightRequest = 50;
            Font = Font.SystemFontOfSize(UIConstants.DefaultTextSize);
            BackgroundColor = Color.White;
            TextColor = Color.FromRgb(63, 169, 245);
            BorderColor = Color.FromRgb(63, 169, 245);
            BorderWidth = 1;
            CornerRadius = 3;
        }
    }
}

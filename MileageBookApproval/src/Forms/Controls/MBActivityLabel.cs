/*
 * A white, left-aligned label that starts with the localized "CommunicationMessage" text and stays
 * hidden until a container shows it.
 */
using System.Text;
using MileageBook.Approval.Forms.UI;
using MileageBook.Approval.Forms.Utilities;
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    public class MBActivityLabel : Label
    {
        public MBActivityLabel()
        {
            TextColor = Color.White;
            Text = LocalizationManager.GetString("CommunicationMessage");
            FontSize = UIConstants.DefaultTextSize;
            HorizontalOptions = LayoutOptions.Start;
            // MBActivityIndicatorView turns this on after constructing the label.
            IsVisible = false;
        }
    }
}

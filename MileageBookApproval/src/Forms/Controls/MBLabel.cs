/*
 * A left-aligned label with dark text at the default size, plus a plain BorderResource string that
 * is only stored here.
 */
using MileageBook.Approval.Forms.UI;
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    public class MBLabel : Label
    {
        public string BorderResource { get; set; }

        public MBLabel() {
            TextColor = Color.FromRgb(23, 50, 70);
            FontSize = UIConstants.DefaultTextSize;
            HorizontalOptions = LayoutOptions.Start;
        }
    }
}

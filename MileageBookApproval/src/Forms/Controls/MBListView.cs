/*
 * A transparent list view that requests the full display width and expands from the top.
 */
using MileageBook.Approval.Forms.UI;
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    public class MBListView : ListView
    {
        public MBListView()
        {
            BackgroundColor = Color.Transparent;
            WidthRequest = DisplaySize.Width;
            VerticalOptions = LayoutOptions.StartAndExpand;
        }
    }
}

/*
 * Platform hook that returns the screen size in Forms layout units.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.UI
{
    public interface IDisplaySize
    {
        Size GetDisplaySize();
    }
}

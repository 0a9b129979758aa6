/*
 * An activity indicator that starts hidden and is not marked as a login indicator unless a caller
 * sets that flag.
 */
using MileageBook.Approval.Forms.Utilities;
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    public class MBActivityIndicator : ActivityIndicator
    {
        public bool IsLoginIndicator { get; set; }

        public MBActivityIndicator()
        {
            IsVisible = false;
            IsLoginIndicator = false;
        }
    }
}

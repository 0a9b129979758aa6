/*
 * An image whose property-changed notification can be raised for any property name on demand.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    internal class IconImage : Image
    {

        public void ForceIconRebind(string name)
        {
            OnPropertyChanged(name);
        }
    }
}

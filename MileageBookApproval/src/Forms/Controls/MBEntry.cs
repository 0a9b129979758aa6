/*
 * An entry with a one-way bindable BackgroundResource string property; this class only stores the
 * value and does not apply it itself.
 */
using MileageBook.Approval.Forms.UI;
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    public class MBEntry : Entry
    {
        public static readonly BindableProperty BackgroundResourceProperty = BindableProperty.Create("BackgroundResource", typeof(string), typeof(MBEntry), default(string),BindingMode.OneWay);

        public string BackgroundResource
        {
            get { return (string)GetValue(BackgroundResourceProperty); }
            set { SetValue(BackgroundResourceProperty, value); }
        }
    }
}

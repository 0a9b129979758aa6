/*
 * A button sized from the shared UI constants that carries a one-way bindable BackgroundResource
 * string; this class only stores that string and does not apply it to the button itself.
 */
using MileageBook.Approval.Forms.UI;
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    public class MBButton2 : Button
    {
        public static readonly BindableProperty BackgroundResourceProperty = BindableProperty.Create("BackgroundResource", typeof(string), typeof(MBButton2), default(string), BindingMode.OneWay);

        public string BackgroundResource
        {
            get { return (string)GetValue(BackgroundResourceProperty); }
            set { SetValue(BackgroundResourceProperty, value); }
        }

        public MBButton2()
        {
            WidthRequest = UIConstants.ButtonWidth;
            HeightRequest = UIConstants.ButtonHeight;
            Font = Font.SystemFontOfSize(UIConstants.DefaultTextSize);
        }
    }
}

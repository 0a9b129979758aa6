/*
 * Extends Editor with a bindable drawable name for the platform renderer and a Font built from the
 * editor's own size and attributes.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    public class MBEditor : Editor
    {
        /// <summary>
        /// Name of a drawable the renderer puts behind an enabled editor.
        /// </summary>
        public static readonly BindableProperty BackgroundResourceProperty = BindableProperty.Create("BackgroundResource", typeof(string), typeof(MBEditor), default(string), BindingMode.OneWay);

        public string BackgroundResource
        {
            get { return (string)GetValue(BackgroundResourceProperty); }
            set { SetValue(BackgroundResourceProperty, value); }
        }

        public Font Font
        {
            // Built anew on each read, so it follows later FontSize or FontAttributes changes.
            get { return Font.SystemFontOfSize(FontSize, FontAttributes); }
        }
    }
}

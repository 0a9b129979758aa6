/*
 * Android renderer for MBEntry. After the base setup, it copies the placeholder into the native
 * hint and uses dark gray for the hint when the text color is black. It also applies a drawable
 * background looked up by its resource name.
 */
using Android.Content;
using MileageBook.Approval.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MileageBookApprovalApp;
using MileageBook.Approval.Android;

[assembly: ExportRenderer(typeof(MBEntry), typeof(MileageBook.Approval.Android.Renderer.MBEntryRenderer))]
namespace MileageBook.Approval.Android.Renderer
{
    public class MBEntryRenderer: EntryRenderer
    {
        public MBEntryRenderer(Context context) : base(context)
        {
        }
        public MBEntry Entry { get { return (MBEntry)Element; } }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {

                var view = Control;

                view.Hint = e.NewElement.Placeholder;

                // Only an exact match with black changes the hint color; other text colors keep
                // the default hint color.
                if (e.NewElement.TextColor == Color.Black)
                    view.SetHintTextColor(global::Android.Graphics.Color.DarkGray);

                if (Entry.BackgroundResource != null)
                {
                    var packageName = Context.PackageName;
                    // GetIdentifier returns 0 for an unknown name, so a missing drawable leaves
                    // the default background.
                    var drawableResId = Resources.GetIdentifier(Entry.BackgroundResource, "drawable", packageName);
                    if (drawableResId > 0)
                    {
                        view.SetBackgroundResource(drawableResId);
                    }
                }
            }
        }
    }
}

/*
 * Renders MBButton as a stock button whose text keeps its letter case. It sets its text again on
 * every child drawable state change so the drawn text follows the button's state.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Android.Renderer;
using Android.Widget;

[assembly: ExportRenderer(typeof(MBButton), typeof(MBButtonRenderer))]
namespace MileageBook.Approval.Android.Renderer
{
    public class MBButtonRenderer : ButtonRenderer
    {
        public MBButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                Control.SetAllCaps(false); // don't uppercase letters
            }
        }

        // Because Android has a bug where the disabled text color doesn't use the button's enbaled/disabled state
        // See https://forums.xamarin.com/discussion/23911/set-button-text-color-in-android-depending-on-button-state
        public override void ChildDrawableStateChanged(global::Android.Views.View child)
        {
            base.ChildDrawableStateChanged(child);
            // This is the same refresh as in MBButton2Renderer: the text is assigned to itself
            // after the base handling has run.
            Control.Text = Control.Text;
        }
    }
}

/*
 * Renders MBButton2 as a stock button that keeps the letter case of its text and uses the drawable
 * named darkbluebutton as its background. It sets its text again whenever a child's drawable state
 * changes.
 */
using System;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Android.Renderer;
using Android.Widget;

[assembly: ExportRenderer(typeof(MBButton2), typeof(MBButton2Renderer))]
namespace MileageBook.Approval.Android.Renderer
{
    public class MBButton2Renderer : ButtonRenderer
    {
        public MBButton2Renderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                global::Android.Widget.Button btn = this.Control;

                btn.SetAllCaps(false); // don't uppercase letters
                String packageName = Context.PackageName;
                // GetIdentifier finds the drawable by name at run time and returns 0 when no
                // drawable has that name.
                int backgroundId = Resources.GetIdentifier("darkbluebutton", "drawable", packageName);
                btn.SetBackgroundResource(backgroundId);
            }
        }

        // Because Android has a bug where the disabled text color doesn't use the button's enbaled/disabled state
        // See https://forums.xamarin.com/discussion/23911/set-button-text-color-in-android-depending-on-button-state
        public override void ChildDrawableStateChanged(global::Android.Views.View child)
        {
            base.ChildDrawableStateChanged(child);
            // Assigning the text back to itself makes the control set its text again, so it is
            // redrawn with the color for its current enabled state.
            Control.Text = Control.Text;
        }
    }
}

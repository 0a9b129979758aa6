/*
 * Renders MBActivityIndicator like the stock indicator and gives it a gray background only when
 * its IsLoginIndicator flag is true.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Android.Renderer;

[assembly: ExportRenderer(typeof(MBActivityIndicator), typeof(MBActivityIndicatorRenderer))]
namespace MileageBook.Approval.Android.Renderer
{
    public class MBActivityIndicatorRenderer : ActivityIndicatorRenderer
    {
        public MBActivityIndicatorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<ActivityIndicator> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && this.Control != null)
            {
                // The cast relies on this renderer being registered only for MBActivityIndicator.
                // The background is set only when an element attaches, so a later change to the
                // flag is not applied.
                var isLoginIndicator = ((MBActivityIndicator)e.NewElement).IsLoginIndicator;
                if (isLoginIndicator == true)
                    this.Control?.SetBackgroundColor(Color.Gray.ToAndroid());
            }
        }
    }
}

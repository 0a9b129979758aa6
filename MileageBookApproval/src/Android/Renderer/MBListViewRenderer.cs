/*
 * Renders every Xamarin.Forms ListView, not only custom ones, turns off the dividers drawn under
 * header views, and guards size measurement against exceptions.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Android.Renderer;
using Android.Widget;
using Android.Views;
using Android.Content;

[assembly: ExportRenderer(typeof(Xamarin.Forms.ListView), typeof(MBListViewRenderer))]
namespace MileageBook.Approval.Android.Renderer
{
    public class MBListViewRenderer :
                     Xamarin.Forms.Platform.Android.ListViewRenderer
    {
        public MBListViewRenderer(Context context) : base(context)
        {
        }

        void DisableHeaderDividers()
        {
            if (Control != null)
            {
                Control.SetHeaderDividersEnabled(false);
            }
        }
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);

            // Configure the control
            if (e.NewElement != null)
            {
                // Configures the list control that the base renderer made, with its adapter.
                  // Must come after base.OnElementChanged, because Control is null until then.
                  DisableHeaderDividers();
            }
        }

        public override SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            SizeRequest sizeRequest = new SizeRequest();
            try
            {
                sizeRequest = base.GetDesiredSize(widthConstraint, heightConstraint);
            }
            catch (Exception)
            {
                // If the base measurement throws, this fixed request is returned instead: 300 by
                // 300, with a minimum of 100 by 100.
                sizeRequest = new SizeRequest(new Size(300, 300), new Size(100, 100));
            }
            return sizeRequest;
        }
    }
}

/*
 * Turns horizontal flings on an MBRelativeLayout into swipe events. The renderer passes touch and
 * generic-motion events from the native view to a GestureDetector. Its listener sorts each fling
 * by direction and calls back into the renderer, which forwards a SwipeEventArgs to the layout's
 * OnSwipe.
 */
using System;

using Android.Content;
using Android.Views;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using MileageBook.Approval.Forms.Controls;
using MileageBookApprovalApp;

[assembly: ExportRenderer(typeof(MBRelativeLayout), typeof(MileageBook.Approval.Android.Renderer.MBRelativeLayoutRenderer))]
namespace MileageBook.Approval.Android.Renderer
{
    public class MBRelativeLayoutRenderer : ViewRenderer
    {

        public class GestureListener : GestureDetector.SimpleOnGestureListener
        {
            MBRelativeLayoutRenderer renderer;

            public GestureListener(MBRelativeLayoutRenderer r)
            {
                renderer = r;
            }

            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                // A fling counts only when its horizontal speed is greater than its vertical
                // speed. For example, velocityX -900 and velocityY 200 give right-to-left, while
                // vertical flings and a velocityX of exactly 0 raise nothing.
                if (Math.Abs(velocityX) > Math.Abs(velocityY))
                {
                    if (velocityX > 0) // scrolling left to right. return
                        renderer.RaiseSwipeEvent(new Forms.Controls.SwipeEventArgs(MileageBook.Approval.Forms.Controls.SwipeDirection.SwipeLeftToRight));
                    else if (velocityX < 0) // right to left so open
                        renderer.RaiseSwipeEvent(new Forms.Controls.SwipeEventArgs(MileageBook.Approval.Forms.Controls.SwipeDirection.SwipeRightToLeft));
                }
                

                // The base listener's result is returned, so the swipe event itself does not
                // change it.
                return base.OnFling(e1, e2, velocityX, velocityY);
            }
        }


        MBRelativeLayout swipeLayout;
        GestureListener listener;
        GestureDetector detector;

        /// <summary>
        /// The detector exists before any element is attached, so handlers subscribed later can use
        /// it at once.
        /// </summary>
        public MBRelativeLayoutRenderer(Context context) : base(context)
        {
            listener = new GestureListener(this);
            detector = new GestureDetector(context, listener);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            // Handlers are added on the first attach and removed when the element is taken away,
            // so reusing the renderer for another element does not subscribe them twice.
            if (e.OldElement == null)
            {
                GenericMotion += HandleGenericMotion;
                Touch += HandleTouch;
            }

            if (e.NewElement != null)
                swipeLayout = (MBRelativeLayout)e.NewElement;

            if (e.NewElement == null)
            {
                GenericMotion -= HandleGenericMotion;
                Touch -= HandleTouch;
            }
            
        }

        void HandleTouch(object sender, TouchEventArgs e)
        {        
            detector.OnTouchEvent(e.Event);
        }

        void HandleGenericMotion(object sender, GenericMotionEventArgs e)
        {
            detector.OnTouchEvent(e.Event);
        }

        /// <summary>
        /// Before an element is attached, swipes are dropped.
        /// </summary>
        public void RaiseSwipeEvent(MileageBook.Approval.Forms.Controls.SwipeEventArgs e)
        {
            if (swipeLayout != null)
                swipeLayout.OnSwipe(e);
        }
    }
}

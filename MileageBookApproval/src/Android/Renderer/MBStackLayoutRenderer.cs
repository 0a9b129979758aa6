/*
 * Detects horizontal flings on an MBStackLayout and passes them to its OnSwipe. The renderer feeds
 * touch and generic motion events into a GestureDetector, whose nested GestureListener calls
 * RaiseSwipeEvent back with a direction.
 */
using Android.Content;
using Android.Views;
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Android.Renderer;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MBStackLayout), typeof(MBStackLayoutRenderer))]
namespace MileageBook.Approval.Android.Renderer
{
    public class MBStackLayoutRenderer : ViewRenderer
    {
        /// <summary>
        /// This is the element that receives swipes; it is set when an element attaches, and
        /// RaiseSwipeEvent does nothing while it is null.
        /// </summary>
        MileageBook.Approval.Forms.Controls.MBStackLayout swipeLayout;
        GestureListener listener;
        GestureDetector detector;

        public MBStackLayoutRenderer(Context context) : base(context)
        {
            listener = new GestureListener(this);
            detector = new GestureDetector(context, listener);
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            // Handlers are added when there was no old element and removed when the element
            // detaches, so a renderer passed from one element to another keeps a single
            // subscription.
            if (e.OldElement == null)
            {
                this.GenericMotion += HandleGenericMotion;
                this.Touch += HandleTouch;
            }

            if (e.NewElement != null)
            {
                swipeLayout = (MBStackLayout)e.NewElement;
            }

            if (e.NewElement == null)
            {
                this.GenericMotion -= HandleGenericMotion;
                this.Touch -= HandleTouch;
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

        public void RaiseSwipeEvent(SwipeEventArgs e)
        {
            if (swipeLayout != null)
                swipeLayout.OnSwipe(e);
        }

        /// <summary>
        /// Turns flings into swipe events and passes every fling on to the base class's handling.
        /// </summary>
        public class GestureListener : GestureDetector.SimpleOnGestureListener
        {
            MBStackLayoutRenderer renderer;

            public GestureListener(MBStackLayoutRenderer r)
            {
                this.renderer = r;
            }

            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                // Only flings faster horizontally than vertically count. Example: velocityX -1200
                // with velocityY 300 raises a right-to-left swipe, and a positive velocityX raises
                // left-to-right.
                if (Math.Abs(velocityX) > Math.Abs(velocityY))
                {
                    if (velocityX > 0)
                    {
                        renderer.RaiseSwipeEvent(new SwipeEventArgs(Forms.Controls.SwipeDirection.SwipeLeftToRight));
                    }
                    else if (velocityX < 0)
                    {
                        renderer.RaiseSwipeEvent(new SwipeEventArgs(Forms.Controls.SwipeDirection.SwipeRightToLeft));
                    }
                }
                return base.OnFling(e1, e2, velocityX, velocityY);
            }
        }
    }
}

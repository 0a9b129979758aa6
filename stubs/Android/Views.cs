// Stands in for Mono.Android's Android.Views: views with their touch events, motion events, the
// gesture detector (a down/up pair becomes a fling) and the window manager's display.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum LayerType
    {
        Software = 1
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Cancel = 3
    }

    [Flags]
    public enum MetaState
    {
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        float x, y;

        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public MotionEventActions Action { get; private set; }
        public MetaState MetaState { get; private set; }

        public float GetX() => x;
        public float GetY() => y;

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaState metaState)
        {
            return new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, x = x, y = y, MetaState = metaState };
        }

        public static MotionEvent Obtain(MotionEvent other)
        {
            return Obtain(other.DownTime, other.EventTime, other.Action, other.x, other.y, other.MetaState);
        }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public bool VerticalFadingEdgeEnabled { get; set; }

        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<GenericMotionEventArgs> GenericMotion;

        // Drawing only: these change nothing a job reads.
        public void SetBackgroundColor(Color color) { }
        public void SetBackgroundResource(int resid) { }
        public void SetMinimumWidth(int minWidth) { }
        public void SetMinimumHeight(int minHeight) { }
        public void SetLayerType(LayerType layerType, Paint paint) { }

        /// <summary>The touch listeners get the event first; what they leave goes to OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            var handler = Touch;
            if (handler != null)
            {
                var args = new TouchEventArgs(true, e);
                handler(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class GenericMotionEventArgs : EventArgs
        {
            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        public virtual void ChildDrawableStateChanged(View child)
        {
        }
    }

    /// <summary>
    /// Turns a down and the next up of one touch into OnFling when the finger moved fast enough,
    /// with the velocity (pixels per second) of that move.
    /// </summary>
    public class GestureDetector : Java.Lang.Object
    {
        // Android's minimum fling velocity, 50 dp per second, at this phone's density.
        const float MinimumFlingVelocity = 50 * DisplayMetrics.PhoneDensity;

        readonly IOnGestureListener listener;
        MotionEvent down;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            this.listener = listener;
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    down = MotionEvent.Obtain(e);
                    return listener.OnDown(e);
                case MotionEventActions.Up:
                    if (down == null)
                        return false;
                    var first = down;
                    down = null;
                    // Velocity is taken from the straight line between down and up over their time
                    // gap, at least 1 ms. Android's detector uses its VelocityTracker on the
                    // recent move samples instead. Here 300 px in 100 ms gives 3000 px per second.
                    float seconds = Math.Max(e.EventTime - first.EventTime, 1) / 1000f;
                    float velocityX = (e.GetX() - first.GetX()) / seconds;
                    float velocityY = (e.GetY() - first.GetY()) / seconds;
                    if (Math.Abs(velocityX) > MinimumFlingVelocity || Math.Abs(velocityY) > MinimumFlingVelocity)
                        return listener.OnFling(first, e, velocityX, velocityY);
                    // Any slow release counts as a tap here, however far the finger moved.
                    // Android's detector reports no single tap once the touch has left the tap
                    // region.
                    return listener.OnSingleTapUp(e);
                case MotionEventActions.Cancel:
                    down = null;
                    return false;
            }
            return false;
        }

        public interface IOnGestureListener : IJavaObject
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Fixed phone metrics; Android fills in the real display's size and density.
        /// </summary>
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = DisplayMetrics.PhoneWidthPixels;
            outMetrics.HeightPixels = DisplayMetrics.PhoneHeightPixels;
            outMetrics.Density = DisplayMetrics.PhoneDensity;
        }
    }

    sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }
}

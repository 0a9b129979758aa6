// Stands in for Xamarin.Forms.Platform.Android's renderer classes: the bases the app's renderers
// derive from, with the members they use. A renderer is an Android view group holding its native
// control; it gets its element through SetElement and follows the element's property changes.
using System;
using System.ComponentModel;
using Android.Views;
using AButton = Android.Widget.Button;
using AListView = Android.Widget.ListView;
using AColor = Android.Graphics.Color;
using AContext = Android.Content.Context;
using AProgressBar = Android.Widget.ProgressBar;
using AView = Android.Views.View;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IDisposable
    {
        VisualElement Element { get; }
        AView View { get; }
        SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; }
        public TElement OldElement { get; }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self)
        {
            if (self.IsDefault)
                return new AColor(0, 0, 0, 255);
            return new AColor((int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B), (int)(255 * self.A));
        }
    }

    interface IPlatformRenderer
    {
        AView NativeControl { get; }
        void LayoutFirst();
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer, IPlatformRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(AContext context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        AView IPlatformRenderer.NativeControl => NativeControl;

        internal virtual AView NativeControl => null;

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            SetElement((TElement)element);
        }

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= SendElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += SendElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        void SendElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnElementPropertyChanged(sender, e);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>Nothing is measured here: the element's requested size.</summary>
        public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            return new SizeRequest(new Size(Math.Max(Element?.WidthRequest ?? 0, 0), Math.Max(Element?.HeightRequest ?? 0, 0)));
        }

        /// <summary>
        /// The body is empty in this stub, so the native control is never laid out, unlike
        /// Xamarin.Forms, whose ViewRenderer lays its control out over the renderer's bounds.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        /// <summary>The platform's first layout of the renderer, at the element's requested size.</summary>
        void IPlatformRenderer.LayoutFirst()
        {
            var density = Device.Info?.ScalingFactor ?? 1;
            OnLayout(true, 0, 0, (int)(Math.Max(Element.WidthRequest, 0) * density), (int)(Math.Max(Element.HeightRequest, 0) * density));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
                SetElement(null);
            base.Dispose(disposing);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        internal override AView NativeControl => Control;

        protected virtual TNativeView CreateNativeControl()
        {
            return default(TNativeView);
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }

        /// <summary>The native control is made when the first element arrives.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (e.NewElement != null && Control == null)
            {
                var control = CreateNativeControl();
                if (control != null)
                    SetNativeControl(control);
            }
            base.OnElementChanged(e);
        }
    }

    public abstract class ViewRenderer : ViewRenderer<View, AView>
    {
        protected ViewRenderer(AContext context) : base(context)
        {
        }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(AContext context) : base(context)
        {
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(AContext context) : base(context)
        {
        }

        protected override AButton CreateNativeControl() => new AButton(Context);
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(AContext context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(AContext context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public class ActivityIndicatorRenderer : ViewRenderer<ActivityIndicator, AProgressBar>
    {
        public ActivityIndicatorRenderer(AContext context) : base(context)
        {
        }

        protected override AProgressBar CreateNativeControl() => new AProgressBar(Context);
    }

    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        public WebViewRenderer(AContext context) : base(context)
        {
        }

        protected override AWebView CreateNativeControl() => new AWebView(Context);
    }

    /// <summary>The list's native list view, whose adapter gives it the rows of the element's items.</summary>
    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        public ListViewRenderer(AContext context) : base(context)
        {
        }

        protected override AListView CreateNativeControl() => new AListView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                Control.Adapter = new ListViewAdapter();
        }

        /// <summary>
        /// The adapter has no members in this stub, so the list gets no rows from it, unlike
        /// Xamarin.Forms, whose adapter builds a row for each item through cell renderers.
        /// </summary>
        sealed class ListViewAdapter : Java.Lang.Object, global::Android.Widget.IListAdapter
        {
        }
    }

    public class CellRenderer : IRegisterable
    {
        public AView GetCell(Cell item, AView convertView, ViewGroup parent, AContext context)
        {
            return GetCellCore(item, convertView, parent, context);
        }

        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, AContext context)
        {
            // This stub hands back the recycled view, or else a new empty group, unlike
            // Xamarin.Forms, where each cell renderer builds the native view for its cell.
            return convertView ?? new ViewGroup(context);
        }
    }

    /// <summary>A view cell's row: the views of its content get their own renderers from the platform.</summary>
    public class ViewCellRenderer : CellRenderer
    {
    }
}

/*
 * Renders every Xamarin.Forms WebView with a transparent native background and software layer
 * drawing, applied each time the element changes.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MileageBook.Approval.Android.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(MBWebViewRenderer))]
namespace MileageBook.Approval.Android.Renderer
{
    class MBWebViewRenderer : WebViewRenderer
    {
        public MBWebViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            Control.SetBackgroundColor(Xamarin.Forms.Color.Transparent.ToAndroid());
            // With a software layer, the view is drawn without hardware acceleration.
            Control.SetLayerType(LayerType.Software, null);
        }
    }
}

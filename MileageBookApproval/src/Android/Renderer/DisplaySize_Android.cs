/*
 * Reports the screen size in density-independent units, which is the unit Forms layouts use. It is
 * registered as the IDisplaySize dependency, reads the default display's pixel metrics, and
 * divides each side by the display density.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Xamarin.Forms;
using MileageBook.Approval.Forms.UI;
using Application = Android.App.Application;

[assembly: Dependency(typeof(MileageBook.Approval.Android.Renderer.DisplaySize_Android))]
namespace MileageBook.Approval.Android.Renderer
{
    public class DisplaySize_Android : IDisplaySize
    {
        public Xamarin.Forms.Size GetDisplaySize()
        {
            var windowManager = Application.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            var metrics = new DisplayMetrics();
            windowManager.DefaultDisplay.GetMetrics(metrics);

            // Example: 1080 pixels at density 2.625 gives about 411.4 units, and 1920 gives about
            // 731.4.
            var width = (metrics.WidthPixels / metrics.Density);
            var height = (metrics.HeightPixels / metrics.Density);
            return new Xamarin.Forms.Size(width, height);
        }
    }
}

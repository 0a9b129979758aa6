/*
 * Renders TripCell items with the standard view-cell renderer. Before each cell is built, it
 * adjusts the parent list: divider lines after headers and footers are hidden, the selector draws
 * on top, and the vertical fading edge is turned off.
 */
using Xamarin.Forms.Platform.Android;
using MileageBook.Approval.Android.Renderer;
using MileageBook.Approval.Forms.UI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;
using System;
using Android.Widget;
using Android.Views;

[assembly: ExportRenderer(typeof(TripCell), typeof(TripCellRenderer))]
namespace MileageBook.Approval.Android.Renderer
{
    public class TripCellRenderer : ViewCellRenderer
    {
        protected override global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, ViewGroup parent, global::Android.Content.Context context)
        {
            //Workaround for WindowLeaked exception
            if (parent != null)
            {
                try
                {
                    // The cast throws if the parent is not a ListView. The exception is swallowed,
                    // so the cell is still created.
                    var list = (global::Android.Widget.ListView)parent;
                    list.SetHeaderDividersEnabled(false);
                    list.SetFooterDividersEnabled(false);
                    // The press and selection highlight is drawn over the cell content rather than
                    // behind it.
                    list.SetDrawSelectorOnTop(true);
                    list.VerticalFadingEdgeEnabled = false;
                }
                catch (Exception)
                {

                }
            }
            // The list settings above run again for every cell the list asks for, so a later
            // change to them would be overwritten.
            return base.GetCellCore(item, convertView, parent, context);
        }
    }
}

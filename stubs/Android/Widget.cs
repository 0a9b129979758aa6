// Stands in for Mono.Android's Android.Widget: the native controls the app's renderers configure.
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
        public string Hint { get; set; }
        // Drawing only: these change nothing a job reads.
        public void SetAllCaps(bool allCaps) { }
        public void SetTextColor(Color color) { }
        public void SetHintTextColor(Color color) { }
        public void SetTextSize(ComplexUnitType unit, float size) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }

    /// <summary>What gives a list view its rows.</summary>
    public interface IListAdapter
    {
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context)
        {
        }

        /// <summary>A list view without an adapter shows no rows.</summary>
        public IListAdapter Adapter { get; set; }

        // Drawing only: these change nothing a job reads.
        public void SetHeaderDividersEnabled(bool headerDividersEnabled) { }
        public void SetFooterDividersEnabled(bool footerDividersEnabled) { }
        public void SetDrawSelectorOnTop(bool onTop) { }
    }
}

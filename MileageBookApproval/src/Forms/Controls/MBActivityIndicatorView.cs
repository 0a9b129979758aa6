/*
 * Builds a semi-transparent black horizontal strip that pairs a running white spinner with a
 * status label. The view starts hidden while both children start visible, so showing it only needs
 * the outer flag changed. Callers change the message through the write-only Text property. XValue
 * and YValue give the offsets that center the strip inside a RelativeLayout.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    public class MBActivityIndicatorView : StackLayout
    {
        MBActivityIndicator activityIndicator;
        MBActivityLabel activityLabel;

        public string Text
        {
            set
            {
                activityLabel.Text = value;
            }
        }

        public MBActivityIndicatorView()
        {
            Padding = new Thickness(10, 10, 10, 0);
            HeightRequest = 80;
            WidthRequest = 300;
            // Black at 60 percent opacity keeps the page behind partly visible.
            BackgroundColor = Color.Black.MultiplyAlpha(0.6);
            Orientation = StackOrientation.Horizontal;

            activityIndicator = new MBActivityIndicator();
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            activityIndicator.Color = Color.White;

            activityLabel = new MBActivityLabel();
            activityLabel.IsVisible = true;

            Children.Add(activityIndicator);
            Children.Add(activityLabel);

            IsVisible = false;
        }

        public double XValue(RelativeLayout r)
        {
            // Centers horizontally using the measured Width: a layout 400 wide with this view 300
            // wide gives (400 - 300) / 2 = 50.
            return (r.Width - Width) / 2;
        }

        public double YValue(RelativeLayout r)
        {
            // Uses the constant 80, the same value as HeightRequest, instead of the measured
            // Height; for a layout 600 high the result is (600 - 80) / 2 = 260.
            return (r.Height - 80) / 2;
        }
    }
}

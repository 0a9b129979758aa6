/*
 * Places two given buttons side by side in a one-row grid that is centered, pinned to the bottom
 * and sized to 80 percent of the display width.
 */
using MileageBook.Approval.Forms.UI;
using MileageBook.Approval.Forms.Utilities;
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    public class MBButtonLayout : Grid
    {
        public MBButtonLayout(Button leftButton, Button rightButton)
        {
            WidthRequest = DisplaySize.Width * 0.8;
            HeightRequest = UIConstants.ButtonHeight;
            Padding = new Thickness(10,
                                 5,
                                 10,
                                 5);
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.End;

        
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Five columns: auto-width columns at both ends, two star columns that split the
            // leftover width equally because both use ButtonWidth as their weight, and a fixed
            // DefaultPadding gap between them.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(UIConstants.ButtonWidth, GridUnitType.Star)});
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(UIConstants.DefaultPadding, GridUnitType.Absolute) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(UIConstants.ButtonWidth, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Columns 1 and 3 are the star columns, and the outer auto columns stay empty.
            Children.Add(leftButton, 1, 2, 0, 1);
            Children.Add(rightButton, 3, 4, 0, 1);
            SizeChanged += (s, e) => {
                ForceLayout();
            };
        }
    }
}

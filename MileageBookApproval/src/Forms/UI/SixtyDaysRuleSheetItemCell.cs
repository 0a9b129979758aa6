/*
 * Builds a list row that shows the bound item's "Identifier" on the left and its "Total"
 * right-aligned on the right, with both texts pulled by property name from whatever object the
 * cell's BindingContext holds.
 */
namespace MileageBook.Approval.Forms.UI
{
    using MileageBook.Approval.Forms.Controls;
    using Xamarin.Forms;

    /// <summary>
    /// Class SixtyDaysRuleSheetItemCell.
    /// </summary>
    /// <seealso cref="Xamarin.Forms.ViewCell" />
    public class SixtyDaysRuleSheetItemCell : ViewCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SixtyDaysRuleSheetItemCell"/> class.
        /// </summary>
        public SixtyDaysRuleSheetItemCell()
        {
            var lblId = new MBLabel
            {
                FontSize = UIConstants.TripCellTextSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            lblId.SetBinding(Label.TextProperty, "Identifier");

            var lblTotalDistance = new MBLabel
            {
                FontSize = UIConstants.TripCellTextSize,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End
            };
            lblTotalDistance.SetBinding(Label.TextProperty, "Total");

            // Column 0 is star-sized and column 1 auto-sized, so the total keeps the width its
            // text needs and the identifier gets the remaining width.
            var layout = new Grid
            {
                Padding = new Thickness(10, 5, 10, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } }
            };

            var row = 0;
            // The left/right/top/bottom arguments are exclusive on the right and bottom, so 0, 1,
            // row, row + 1 places the label in column 0 of row 0 only.
            layout.Children.Add(lblId, 0, 1, row, row + 1);
            layout.Children.Add(lblTotalDistance, 1, 2, row, row + 1);
            row++;

            this.View = layout;
        }
    }
}

/*
 * Renders a list group header cell: a bold label bound to the item's FullDateTimeString, with a
 * light grey one-unit line at the bottom. The cell height is reset to a fixed constant whenever a
 * new binding context arrives.
 */
using Xamarin.Forms;

using MileageBook.Approval.Forms.Controls;

namespace MileageBook.Approval.Forms.UI
{
    public class TripGroupCell : ViewCell
    {
        public TripGroupCell()
        {
            var nameLabel = new MBLabel
            {
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 10, 0, 5)
            };

            nameLabel.SetBinding(Label.TextProperty, "FullDateTimeString");
            nameLabel.IsEnabled = false;

            var separator = new BoxView
            {
                Color = Color.FromRgb(238, 238, 238),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 1
            };

            // The grid has one auto-height row and one star-width column. The separator is added
            // without a position, so it shares row 0 and column 0 with the label, and EndAndExpand
            // pins it to the bottom of that cell.
            View = new Grid
            {
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star }
                },
                Children =
                {
                    {nameLabel, 0, 1, 0, 1},
                    separator
                }
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // This runs after the base handler, so the fixed height is applied again each time the
            // cell gets a new item.
            Height = UIConstants.TripGroupCellHeight;
        }
    }
}

/*
 * Builds a horizontal row of two grids, one for GPS trips and one for manual trips, and each grid
 * layers an icon under a label bound to a total. Init does all the building and runs from the
 * constructor. It is virtual, so subclasses can adjust the icons after the base setup.
 * SetIconBindingContext copies the row's context onto both icon images.
 */
using MileageBook.Approval.Forms.Data;
using MileageBook.Approval.Forms.UI;
using MileageBook.Approval.Forms.Utilities;
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls
{
    public class TripIconStackLayout : MBStackLayout
    {
        protected Image rejectedImage;
        protected Image gpsImage;
        protected Image manuallyImage;

        public TripIconStackLayout()
        {
            // A subclass override runs here, before that subclass's own constructor body, so it
            // must not depend on fields set in that body.
            Init();
        }

        protected virtual void Init()
        { 
                gpsImage = new MBIconGPS();
                manuallyImage = new MBIconManually();


                var gpsLabel = new MBLabel()
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 26, 10, 10)

                };

                gpsLabel.SetBinding(Label.TextProperty, "TotalAuto");

                var manLabel = new MBLabel()
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 26, 10, 10)

                };

                manLabel.SetBinding(Label.TextProperty, "TotalManuall");

                var gpsGrid = new Grid();
                gpsGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                gpsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                // The image and label share cell 0,0, so the label draws on top of the image, and
                // its top margin of 26 moves the text down within the cell.
                gpsGrid.Children.Add(gpsImage, 0, 1, 0, 1);
                gpsGrid.Children.Add(gpsLabel, 0, 1, 0, 1);

                var manGrid = new Grid();
                manGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                manGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                manGrid.Children.Add(manuallyImage, 0, 1, 0, 1);
                manGrid.Children.Add(manLabel, 0, 1, 0, 1);
                // At this point a newly constructed view still has a null BindingContext, so the
                // default Trip check fails and no visibility bindings are made from here.
                CreateIconBindings();
                Orientation = StackOrientation.Horizontal;
                BackgroundColor = Color.Transparent;
                HorizontalOptions = LayoutOptions.FillAndExpand;

                MinimumHeightRequest = 21;

                Children.Add(gpsGrid);
                Children.Add(manGrid);
          
        }

        protected virtual void CreateIconBindings()
        { 
            if (BindingContext is Trip)
            {
                gpsImage.SetBinding(IsVisibleProperty, "IsAuto");
                manuallyImage.SetBinding(IsVisibleProperty, "IsManually");
            }
        }

        /// <summary>
        /// Reads the row's current BindingContext, so call it after the row's context has been set.
        /// </summary>
        public void SetIconBindingContext()
        {
            gpsImage.BindingContext = BindingContext;
            manuallyImage.BindingContext = BindingContext;
        }

        public void ForceIconRebind()
        {
        }
    }
}

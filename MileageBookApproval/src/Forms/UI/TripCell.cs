/*
 * Shows one trip as a card inside a list, with every label bound by property name to the Trip set
 * as the cell's BindingContext. The app's settings are read once, in the constructor, and decide
 * whether the time, odometer, trip type and ID rows are shown and where the map button sits. The
 * map button hands the trip to TripsForm.UpdateMap. The reject button does one of two things: for
 * a trip that is not yet rejected it opens RejectCommentForm; for a rejected trip it sends a
 * cancel request through a ConnectionManager held in the cm field. That manager's Success and
 * Failed events are handled on the main thread: both hide TripsForm's activity view, and on
 * success the local reject-history record is deleted and the cell is re-measured. The isNavigating
 * flag stops a second tap from starting a second action while the first is running.
 */
using System;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using MileageBook.Approval.Forms.Data;
using MileageBook.Approval.Forms.Connection;
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Forms.Utilities;

namespace MileageBook.Approval.Forms.UI
{
    /// <summary>
    /// Every handler here casts BindingContext to Trip, so the cell must only be bound to Trip
    /// objects, or a click throws InvalidCastException.
    /// </summary>
    public class TripCell : ViewCell
    {
        /// <summary>
        /// The owning form, used for navigation, alerts, the activity view and the map.
        /// </summary>
        TripsForm TripsForm;
        /// <summary>
        /// The report this trip belongs to; its ReportID helps find the reject-history record to
        /// delete.
        /// </summary>
        TripReport TripReport;
        /// <summary>
        /// Set while a reject-button action runs, so repeated taps are ignored.
        /// </summary>
        bool isNavigating;
        MBLabel rejectedReasonText;
        /// <summary>
        /// The current cancel-reject request; kept in a field because Connection_Success reads its
        /// ResultXml after the request finishes.
        /// </summary>
        ConnectionManager cm;

        /// <summary>
        /// Builds the whole view tree once. The bindings below name Trip properties as strings and
        /// take their values from whatever BindingContext is assigned later. Visibility driven by
        /// settings is fixed here, so cells that already exist do not follow later changes to those
        /// settings.
        /// </summary>
        public TripCell(TripsForm tripsForm, TripReport tripReport)
        {
            TripsForm = tripsForm;
            TripReport = tripReport;

            // Caption labels use the muted gray and shared caption size; this one is hidden
            // entirely when the time setting is off.
            MBLabel timeLabel = new MBLabel {
                TextColor = Color.FromRgb(149, 152, 154),
                FontSize = UIConstants.TripCellTextSize,
                Text = LocalizationManager.GetLabelString("TimeLabel"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = MileageBookApprovalApp.App.Settings.UseTime
            };

            MBLabel startStopTime = new MBLabel {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = MileageBookApprovalApp.App.Settings.UseTime
            };
            // A binding path that names no property on Trip fails silently in Xamarin.Forms and
            // leaves the label empty.
            startStopTime.SetBinding(Label.TextProperty, "StartStopTimeString");

            Button mapButton = new Button {
                Image = "icon_map_pin.png",
                BackgroundColor = Color.Transparent,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 2, 2, 0)
            };
            // The bound image replaces the initial map-pin file as soon as a Trip is bound.
            mapButton.SetBinding(Button.ImageProperty, "MapPin");
            mapButton.Clicked += MapButton_Clicked;

            // Two columns: the star column takes the time text, the auto column fits the map
            // button when it is placed here.
            Grid timeGrid = new Grid();
            timeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Placed in column 0, row 0 (left, right, top, bottom), which is the star column.
            timeGrid.Children.Add(startStopTime, 0, 1, 0, 1);

            Image fromToIcon = new Image {
                Source = "icon_from_to.png",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            MBLabel fromAddress = new MBLabel {
                FontSize = 14,
                Margin = new Thickness(0, 0, 0, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            fromAddress.SetBinding(Label.TextProperty, "FromAddress");

            MBLabel toAddress = new MBLabel {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            toAddress.SetBinding(Label.TextProperty, "ToAddress");

            // Stacks the start and end addresses vertically; fromAddress's 10-unit bottom margin
            // separates the two.
            MBStackLayout addressLayout = new MBStackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            addressLayout.Children.Add(fromAddress);
            addressLayout.Children.Add(toAddress);

            Grid addressTimeGrid = new Grid();
            addressTimeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            addressTimeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            addressTimeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // With the time row hidden, this address row becomes the top row of the card.
            addressTimeGrid.Children.Add(addressLayout, 0, 1, 0, 1);

            // The map button goes into column 1 of whichever row is topmost and visible: next to
            // the addresses when time is off, next to the start/stop time when it is on.
            if (!MileageBookApprovalApp.App.Settings.UseTime)
            {
                addressTimeGrid.Children.Add(mapButton, 1, 2, 0, 1);
            }
            else
            {
                timeGrid.Children.Add(mapButton, 1, 2, 0, 1);
            }

            MBLabel odometerHeader = new MBLabel
            {
                TextColor = Color.FromRgb(149, 152, 154),
                FontSize = UIConstants.TripCellTextSize,
                Text = LocalizationManager.GetLabelString("OdometerHeader"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = MileageBookApprovalApp.App.Settings.UseOdometer
            };

            MBLabel odometerStartStop = new MBLabel {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = MileageBookApprovalApp.App.Settings.UseOdometer
            };
            // Shown only when odometer use is enabled; the text comes from the trip's combined
            // start/stop string.
            odometerStartStop.SetBinding(Label.TextProperty, "OdometerStartAndStopString");

            MBLabel tripTypeCaption = new MBLabel
            {
                TextColor = Color.FromRgb(149, 152, 154),
                FontSize = UIConstants.TripCellTextSize,
                Text = LocalizationManager.GetLabelString("TripType"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = MileageBookApprovalApp.App.Settings.UseTripType
            };

            MBLabel tripTypeText = new MBLabel
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = MileageBookApprovalApp.App.Settings.UseTripType
            };
            tripTypeText.SetBinding(Label.TextProperty, "TripTypeText");

            MBLabel tripNameCaption = new MBLabel
            {
                TextColor = Color.FromRgb(149, 152, 154),
                FontSize = UIConstants.TripCellTextSize,
                Text = LocalizationManager.GetLabelString("PurposeLabel"),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            MBLabel tripNameText = new MBLabel {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            tripNameText.SetBinding(Label.TextProperty, "TripName");

            // This caption's text comes from a setting rather than the localization table, so the
            // ID field's label can vary.
            MBLabel tripIDFieldCaption = new MBLabel
            {
                TextColor = Color.FromRgb(149, 152, 154),
                FontSize = UIConstants.TripCellTextSize,
                Text = MileageBookApprovalApp.App.Settings.IDFieldLocalizedLabelString,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = MileageBookApprovalApp.App.Settings.UseIDField
            };

            MBLabel tripIDFieldText = new MBLabel {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = MileageBookApprovalApp.App.Settings.UseIDField
            };
            tripIDFieldText.SetBinding(Label.TextProperty, "TripIDField");

            MBLabel tripNotesCaption = new MBLabel
            {
                TextColor = Color.FromRgb(149, 152, 154),
                FontSize = UIConstants.TripCellTextSize,
                Text = LocalizationManager.GetLabelString("NotesHeader"),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            MBLabel tripNotesText = new MBLabel {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 10)
            };
            tripNotesText.SetBinding(Label.TextProperty, "Notes");

            // This and the next five views make the reject-history block, and all of them are
            // shown or hidden together through ShowRejectHistory.
            Image rejectIcon = new Image
            {
                Source = "icon_alert.png",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 5, 0, 10)
            };
            rejectIcon.SetBinding(VisualElement.IsVisibleProperty, "ShowRejectHistory");

            MBLabel rejectText = new MBLabel
            {
                FontSize = 18,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            rejectText.SetBinding(VisualElement.IsVisibleProperty, "ShowRejectHistory");
            rejectText.SetBinding(Label.TextProperty, "RejectedHistoryCaption");

            // Kept as a field, but it is used only through its bindings, like the other labels.
            rejectedReasonText = new MBLabel
            {
                Margin = new Thickness(10, 0, 0, 20),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            rejectedReasonText.SetBinding(Label.TextProperty, "RejectedReasonText");
            rejectedReasonText.SetBinding(VisualElement.IsVisibleProperty, "ShowRejectHistory");

            // The four BoxViews draw a 1-unit black frame around rows 7–8. Each one spans both
            // columns, and its alignment picks the edge: top and bottom use Start/End vertical
            // options at height 1, left and right use Start/End horizontal options at width 1.
            BoxView top = new BoxView {
                Color = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 1,
                WidthRequest = 2,
                Margin = new Thickness(5, 0, 5, 5)
            };
            top.SetBinding(VisualElement.IsVisibleProperty, "ShowRejectHistory");

            BoxView bottom = new BoxView
            {
                Color = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 1,
                WidthRequest = 2,
                Margin = new Thickness(5, 0, 5, 5)
            };
            bottom.SetBinding(VisualElement.IsVisibleProperty, "ShowRejectHistory");

            BoxView left = new BoxView
            {
                Color = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                WidthRequest = 1,
                Margin = new Thickness(5, 0, 0, 5),
            };
            left.SetBinding(VisualElement.IsVisibleProperty, "ShowRejectHistory");

            BoxView right = new BoxView
            {
                Color = Color.Black,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                WidthRequest = 1,
                Margin = new Thickness(0, 0, 5, 5),
            };
            right.SetBinding(VisualElement.IsVisibleProperty, "ShowRejectHistory");

            // The automatic and manual icons share row 9. Only the one whose bound flag is true is
            // visible; if both flags were true they would overlap. Their background matches the
            // footer's gray.
            StackLayout autoLayout = AddLeftPadding(new MBIconGPS { BackgroundColor = Color.FromRgb(247, 247, 247) }, Color.FromRgb(247, 247, 247));
            autoLayout.SetBinding(VisualElement.IsVisibleProperty, "IsAuto");

            StackLayout manuallyLayout = AddLeftPadding(new MBIconManually { BackgroundColor = Color.FromRgb(247, 247, 247) }, Color.FromRgb(247, 247, 247));
            manuallyLayout.SetBinding(VisualElement.IsVisibleProperty, "IsManually");

            // Uses GetString, not GetLabelString like the captions above.
            MBLabel distanceCaption = new MBLabel
            {
                TextColor = Color.FromRgb(149, 152, 154),
                FontSize = UIConstants.TripCellTextSize,
                Text = LocalizationManager.GetString("DistanceLabel"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            MBLabel distanceText = new MBLabel {
                FontSize = 22,
                HorizontalOptions = LayoutOptions.Start
            };
            distanceText.SetBinding(Label.TextProperty, "DistanceString");

            // Caption and value are stacked and centered in the first footer column.
            MBStackLayout distanceLayout = new MBStackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            distanceLayout.Children.Add(distanceCaption);
            distanceLayout.Children.Add(distanceText);

            MBLabel purposeLabel = new MBLabel
            {
                TextColor = Color.FromRgb(149, 152, 154),
                FontSize = UIConstants.TripCellTextSize,
                Text = "",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            MBLabel purposeText = new MBLabel
            {
                FontSize = 22,
                HorizontalOptions = LayoutOptions.Start,
                Text = ""
            };

            // Fills the middle footer column, which keeps the reject button in the third column.
            MBStackLayout purposeLayout = new MBStackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            purposeLayout.Children.Add(purposeLabel);
            purposeLayout.Children.Add(purposeText);

            MBButton rejectTripButton = new MBButton {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 110,
                HeightRequest = 38,
                Margin = new Thickness(0, 3, 8, 3),
            };
            // The button's caption is bound, so it can read differently for rejected and
            // unrejected trips; the click handler itself branches on trip.IsRejected.
            rejectTripButton.SetBinding(Button.TextProperty, "RejectButtonText");
            rejectTripButton.Clicked += RejectTripButton_Clicked;

            BoxView line = new BoxView {
                Color = Color.FromRgb(238, 238, 238),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 1
            };

            BoxView line2 = new BoxView
            {
                Color = Color.FromRgb(238, 238, 238),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 1
            };

            // Three equal star columns: distance, the middle stack, and the reject button. The
            // light gray background matches the icon wrappers beneath it.
            Grid footerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                },
                BackgroundColor = Color.FromRgb(247, 247, 247)
            };

            footerGrid.Children.Add(distanceLayout, 0, 1, 0, 1);
            footerGrid.Children.Add(purposeLayout, 1, 2, 0, 1);
            // Columns 2–3 are the third, rightmost column.
            footerGrid.Children.Add(rejectTripButton, 2, 3, 0, 1);

            // The frame border is added last and spans all ten rows and both columns (see below),
            // so it draws over the whole card.
            MBFrameBorder frameBorder = new MBFrameBorder();

            // Row map: 0 time, 1 addresses, 2 odometer, 3 trip type, 4 purpose, 5 ID field, 6
            // notes, 7–8 reject history, 9 footer. Rows are Auto, so a row whose views are hidden
            // collapses to nothing.
            Grid grid = new Grid
            {
                Margin = new Thickness(0, 3, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                }
            };

            // Column 0 holds the padded captions or icons, and column 1 holds the values.
            grid.Children.Add(AddLeftPadding(timeLabel), 0, 1, 0, 1);
            grid.Children.Add(timeGrid, 1, 2, 0, 1);

            grid.Children.Add(fromToIcon, 0, 1, 1, 2);
            grid.Children.Add(addressTimeGrid, 1, 2, 1, 2);

            grid.Children.Add(AddLeftPadding(odometerHeader), 0, 1, 2, 3);
            grid.Children.Add(odometerStartStop, 1, 2, 2, 3);

            grid.Children.Add(AddLeftPadding(tripTypeCaption), 0, 1, 3, 4);
            grid.Children.Add(tripTypeText, 1, 2, 3, 4);

            grid.Children.Add(AddLeftPadding(tripNameCaption), 0, 1, 4, 5);
            grid.Children.Add(tripNameText, 1, 2, 4, 5);

            grid.Children.Add(AddLeftPadding(tripIDFieldCaption), 0, 1, 5, 6);
            grid.Children.Add(tripIDFieldText, 1, 2, 5, 6);

            grid.Children.Add(AddLeftPadding(tripNotesCaption), 0, 1, 6, 7);
            grid.Children.Add(tripNotesText, 1, 2, 6, 7);

            grid.Children.Add(rejectIcon, 0, 1, 7, 8);
            grid.Children.Add(rejectText, 1, 2, 7, 8);
            // The rejection reason spans both columns so long text is not squeezed into the
            // caption column.
            grid.Children.Add(AddLeftPadding(rejectedReasonText), 0, 2, 8, 9);
            grid.Children.Add(top, 0, 2, 7, 9);
            grid.Children.Add(bottom, 0, 2, 7, 9);
            grid.Children.Add(left, 0, 2, 7, 9);
            grid.Children.Add(right, 0, 2, 7, 9);

            // Later children in a Grid are drawn on top. The footer added below covers column 1,
            // so only the column-0 part of the icon wrapper stays visible.
            grid.Children.Add(autoLayout, 0, 2, 9, 10);
            grid.Children.Add(manuallyLayout, 0, 2, 9, 10);

            grid.Children.Add(footerGrid, 1, 2, 9, 10);
            // Spans both columns with StartAndExpand, so it draws as a separator along the top of
            // the footer row.
            grid.Children.Add(line, 0, 2, 9, 10);
            grid.Children.Add(frameBorder, 0, 2, 0, 10);

            // Padding of 10 on the left, top and right, with none at the bottom, gives the gap
            // between consecutive cards.
            Grid wrapperLayout = new Grid { Padding = new Thickness(10, 10, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                }
            };
            int row = 0;
            wrapperLayout.Children.Add(grid, 0, 1, row, row + 1);

            View = wrapperLayout;
        }

        /// <summary>
        /// Sets the trip's IsMapShown flag and forces its change notification before passing the
        /// trip to TripsForm.UpdateMap, so the trip is already marked as shown when the form
        /// receives it.
        /// </summary>
        private void MapButton_Clicked(object sender, EventArgs e)
        {
            ((Trip)BindingContext).IsMapShown = true;
            ((Trip)BindingContext).ForceIsMapShownChanged();
            TripsForm.UpdateMap((Trip)BindingContext);
        }

        /// <summary>
        /// async void, because it is an event handler. The flag is cleared only after the chosen
        /// branch returns. For a rejected trip that happens right away, since the cancel request
        /// only starts here and finishes in the connection callbacks. For the other branch it
        /// happens once NavigateTo completes.
        /// </summary>
        async void RejectTripButton_Clicked(object sender, EventArgs e)
        {
            if(isNavigating)
            {
                return;
            }
            isNavigating = true;

            Trip trip = (Trip)BindingContext;

            if(trip.IsRejected)
            {
                // The local reject record is deleted only once the server has withdrawn the
                // rejection (see Connection_Success).
                BeginRejectTripCancelConnect(trip);
            }
            else
            {
                // The form gets the trip, its report and this cell.
                await TripsForm.NavigateTo(new RejectCommentForm(trip, TripReport, this));
            }

            isNavigating = false;     
        }

        /// <summary>
        /// Wraps a view in a StackLayout with a 10-unit left inset so captions and icons line up in
        /// column 0. The background color lets the footer icons blend with the footer's gray.
        /// </summary>
        private StackLayout AddLeftPadding(View label, Color backgroundColor)
        {
            StackLayout wrapperLayout = new StackLayout { Padding = new Thickness(10, 0, 0, 0),
                BackgroundColor = backgroundColor
            };
            wrapperLayout.Children.Add(label);

            return wrapperLayout;
        }
    
        /// <summary>
        /// Default overload, used for captions, with a transparent background.
        /// </summary>
        private StackLayout AddLeftPadding(View label)
        {
            return AddLeftPadding(label, Color.Transparent);
        }

        /// <summary>
        /// Sends the withdrawal of a rejection to the server; with no network it only shows an
        /// alert and returns, leaving the local record as it is.
        /// </summary>
        private void BeginRejectTripCancelConnect(Trip trip)
        {
            // The network check comes first, so with no network the activity view is never shown
            // and no connection is created.
            if(!NetworkManager.IsNetworkAvailable())
            {
                TripsForm.DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"), LocalizationManager.GetString("ConnectionNoNetworkMessage"), LocalizationManager.GetString("ErrorButton"));
                return;
            }

            // The activity view shown here is hidden again in both Connection_Success and
            // Connection_Failed.
            TripsForm.ActivityView.Text = LocalizationManager.GetString("TripLoadingCoordinates");
            TripsForm.ActivityView.IsVisible = true;
            // Each request gets a new ConnectionManager, and the handlers are attached before the
            // call starts so no result is missed.
            cm = new ConnectionManager();
            cm.Success += Connection_Success;
            cm.Failed += Connection_Failed;
            cm.RejectTripCancelled(MileageBookApprovalApp.App.AppStorage.LoggedInUser, TripReport, trip);
        }

        /// <summary>
        /// BeginInvokeOnMainThread queues the work onto the UI thread, which is needed because the
        /// handler changes visible views. The local reject record is left untouched, so the trip
        /// stays rejected.
        /// </summary>
        private void Connection_Failed(object sender, Connection.FailedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                TripsForm.ActivityView.IsVisible = false;
                TripsForm.DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"), LocalizationManager.GetString("ConnectionFailedMessage"), LocalizationManager.GetString("ErrorButton"));
            });
        }

        /// <summary>
        /// Success means the exchange completed; the server's own result can still report failure.
        /// In that case its ErrorCode is turned into a message by FromResultErrorCode and nothing
        /// local changes.
        /// </summary>
        private void Connection_Success(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                TripsForm.ActivityView.IsVisible = false;
                if (!cm.ResultXml.Result.Success)
                {
                    TripsForm.DisplayAlert(LocalizationManager.GetString("ErrorCaption"), ConnectionManager.FromResultErrorCode(cm.ResultXml.Result.ErrorCode), LocalizationManager.GetString("ErrorButton"));
                }
                else
                {
                    // The trip is taken from BindingContext when the callback runs, not captured
                    // when the request started.
                    Trip trip = (Trip)BindingContext;
                    // The record is looked up by the trip's ID together with the report's ID,
                    // which is cast to int.
                    TripRejectHistory.Get(trip.TripID, (int)TripReport.ReportID).Delete();
                    // Raises the trip's rejected-state change. ForceUpdateSize then makes the list
                    // re-measure this cell, whose height can change as the rows bound to the
                    // reject history collapse.
                    trip.ForceIsRejectedChanged();
                    ForceUpdateSize();
                }
            });
        }
    }
}

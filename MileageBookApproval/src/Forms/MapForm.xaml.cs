/*
 * Shows a trip's recorded route on a map, centred on the trip's first stored coordinate or on a
 * fixed fallback position. The constructor builds the page header with a back button and a
 * centre-map button, then the map and a spinner. Each time the page appears, it draws coordinates
 * from the local store. If none are stored, it starts a background thread that requests them from
 * the server through a ConnectionManager. The success and failure events are moved onto the main
 * thread; on success the local store is read again. OnDisappearing cancels any request still held
 * in the connectionManager field.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using MileageBook.Approval.Forms.Utilities;

using Xamarin.Forms;

using Xamarin.Forms.Maps;
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Forms.Connection;
using MileageBook.Approval.Forms.Data;
using MileageBookApprovalApp;
using MileageBook.Approval.Forms.UI;

namespace MileageBook.Approval.Forms
{
    public partial class MapForm : ContentPage
    {
        /// <summary>
        /// Spinner shown while coordinates are fetched from the server; it is hidden on failure, on
        /// a server reply, or when the page disappears while a request is held.
        /// </summary>
        MBActivityIndicatorView activityView;

        /// <summary>
        /// Gets or sets the trip object.
        /// </summary>
        /// <value>The trip.</value>
        public Trip Trip { get; private set; }

        /// <summary>
        /// Created in the constructor; UpdateMap draws coordinates on it and ClearRoute is set just
        /// before the page is left through the back button.
        /// </summary>
        MBMap map;

		Xamarin.Forms.Maps.MapSpan span;
		/// <summary>
		/// Runs BeginGetCoordinates, which sets this back to null once the request call has
		/// returned.
		/// </summary>
		Thread threadGetCoordinates;
		/// <summary>
		/// Assigned on the worker thread in BeginGetCoordinates; OnDisappearing treats a non-null
		/// value as a request to cancel and then clears it.
		/// </summary>
		private ConnectionManager connectionManager;
        /// <summary>
        /// Set while a back navigation is being awaited, so extra taps on the back button are
        /// ignored.
        /// </summary>
        private bool isNavigating;

        /// <summary>
        /// Initializes a new instance of the <see cref="MileageBook.Approval.Forms.MapForm"/> class.
        /// </summary>
        /// <param name="trip">Trip.</param>
        public MapForm(Trip trip)
        {
            TrackerManager.Track("Map form opened", "TripID", trip.UniqueID.ToString());

            this.Trip = trip;

            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            var backTap = new TapGestureRecognizer();
            backTap.Command = new Command(async () =>
            {
                // A tap that arrives while NavigateBack is still awaited returns at once, so only
                // one back navigation runs at a time.
                if (isNavigating)
                {
                    return;
                }

                isNavigating = true;

                if (map != null)
                {
                    map.ClearRoute = true;
                }

                await this.NavigateBack();

                isNavigating = false;
            });

            var centerMapTap = new TapGestureRecognizer();
            centerMapTap.Command = new Command(() =>
            {
                // The map field is assigned later in this constructor, but this command can only
                // run after construction has finished.
                map.CenterCamera();
            });

            var headerLayout = MBPageHeader.Create(LocalizationManager.GetString("MapFormTitle"), ImageSources.BackButton, backTap, ImageSources.CenterMapButton, centerMapTap);

            // Fallback centre, shown with a 200 km radius, used when the local store holds no
            // coordinate for this trip.
            var defLat = 56.185311;
            var defLon = 10.404166;

            // Use default radius
            double defRadius = 200;

            // Check if we've got any point. If so it becomes the point we center in the map.
            var tripCoordinates = TripCoordinate.GetTripCoordinates(Trip.UniqueID);
            // When coordinates are stored, the first one becomes the centre and the radius drops
            // to 2 km, so the span covers about 4 km around the start of the route.
            if (tripCoordinates != null && tripCoordinates.Count > 0)
            {
                // Get first point
                defLat = tripCoordinates[0].Latitude;
                defLon = tripCoordinates[0].Longitude;
                // Center closer to first point
                defRadius = 2;
            }
            this.span = Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(new Position(defLat, defLon), Distance.FromKilometers(defRadius));


            map = new MBMap(this.span)
            {
                IsShowingUser = false,
                HeightRequest = DisplaySize.Height - UIConstants.PageHeaderHeight,
                WidthRequest = DisplaySize.Width,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Trip = Trip,
            };

            activityView = new MBActivityIndicatorView();

            var mapStack = new StackLayout()
            {
                Padding = new Thickness(0, 0, 0, 0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            mapStack.Children.Add(map);

            var rootLayout = new MBRelativeLayout()
            {
                Padding = UIConstants.RootLayoutPadding,
                WidthRequest = DisplaySize.Width,
                HeightRequest = DisplaySize.Height
            };

            rootLayout.Children.Add(headerLayout,
                xConstraint: Constraint.RelativeToParent((parent) =>
                {
                    return 0;
                }),
                yConstraint: Constraint.RelativeToParent((parent) =>
                {
                    return headerLayout.YConstraint;
                }));

            rootLayout.Children.Add(mapStack,
                xConstraint: Constraint.RelativeToParent((parent) =>
                {
                    return 0;
                }),
                yConstraint: Constraint.RelativeToView(headerLayout, (parent, v) =>
                {
                    return v.Y + v.Height;
                }),
                widthConstraint: Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                heightConstraint: Constraint.RelativeToParent((parent) =>
                {
                    // Leaves the space under the header, minus 20 more units when
                    // AppDevice.OnPlatform picks its first value and nothing otherwise.
                    return parent.Height - headerLayout.Height - (AppDevice.OnPlatform(20, 0, 0));
                }));

            rootLayout.Children.Add(activityView,
                xConstraint: Constraint.RelativeToParent((p) =>
                {
                    // The spinner computes its own position from the parent through its XValue and
                    // YValue helpers.
                    return activityView.XValue(p);
                }),
                yConstraint: Constraint.RelativeToParent((p) =>
                {
                    return activityView.YValue(p);
                }));

            this.SetMBBackground();
            Content = rootLayout;
        }

        void OnBackPressed(object sender, EventArgs e)
        {
            // Pops the page directly, without the isNavigating guard and without clearing the map
            // route as the header's back button does.
            Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Get all trip coordinates. If we have some data we don't need to communicate the server otherwise do a call.
            var tripCoordinates = TripCoordinate.GetTripCoordinates(Trip.UniqueID);
            // Stored coordinates are drawn without any network call; only an empty store leads to
            // a server request.
            if (tripCoordinates.Count > 0)
            {
                map.UpdateMap(tripCoordinates);
            }
            else
            {
                // Get trip coordinates from server
                this.threadGetCoordinates = new Thread(this.BeginGetCoordinates);
                // The request runs off the UI thread; its result comes back through the Success
                // and Failed handlers, not from this call.
                this.threadGetCoordinates.Start();

                activityView.IsVisible = true;
            }
        }

        protected override void OnDisappearing()
        {
            if (connectionManager != null)
            {
                // Cancels the pending request and hides the spinner. The field is cleared, so a
                // later disappearance does nothing here.
                connectionManager.CancelRequest();
                connectionManager = null;
                activityView.IsVisible = false;
            }

            base.OnDisappearing();
        }


        void BeginGetCoordinates()
		{
			// Handlers are attached before the request starts so that neither outcome is missed.
			connectionManager = new ConnectionManager();
			connectionManager.Success += Connection_Success;
			connectionManager.Failed += Connection_Failed;

			connectionManager.GetTripCoordinates(App.AppStorage.LoggedInUser, this.Trip);

			// Only the thread reference is dropped here; the request outcome still arrives through
			// the events.
			this.threadGetCoordinates = null;
		}

        void Connection_Failed(object sender, FailedEventArgs e)
        {
            // The handler can be raised off the UI thread, so the spinner and the alert are
            // updated on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                activityView.IsVisible = false;
                DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"), LocalizationManager.GetString("ConnectionFailedMessage"),LocalizationManager.GetString("ErrorButton"));
            });
        }

        /// <summary>
        /// Lets synchronous callers show an alert without awaiting it.
        /// </summary>
        private async void ShowMessage(string caption, string msg, string button)
        {
            await DisplayAlert(caption, msg, button);
        }

        void OnConnectionSucceeded(ConnectionManager cm)
        {
            activityView.IsVisible = false;

            // On success the coordinates are read again from the local store rather than from the
            // response. If the store is still empty, the no-map-data message is shown. A failed
            // result is turned into text by FromResultErrorCode.
            if (cm.ResultXml.Result.Success)
			{
                List<TripCoordinate> tripCoordinates = TripCoordinate.GetTripCoordinates(Trip.UniqueID);

                if (tripCoordinates.Count > 0)
                {
                    map.UpdateMap(tripCoordinates);
                }
                else
                {
                    ShowMessage(LocalizationManager.GetString("NoMapDataCaption"), LocalizationManager.GetString("NoMapData"), LocalizationManager.GetString("ErrorButton"));
                }
			}
			else
			{
                ShowMessage(LocalizationManager.GetString("ErrorCaption"), ConnectionManager.FromResultErrorCode(cm.ResultXml.Result.ErrorCode),LocalizationManager.GetString("ErrorButton"));
			}
        }

        void Connection_Success(object sender, EventArgs e)
        {
            // The sender is cast back to ConnectionManager so OnConnectionSucceeded can read its
            // ResultXml.
            Device.BeginInvokeOnMainThread(() => OnConnectionSucceeded((ConnectionManager)sender));
        }
    }
}

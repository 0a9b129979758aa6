/*
 * Shows a trip report's trips in a list grouped by start day, with a small map above the list that
 * draws the route of the trip passed to UpdateMap. UpdateMap turns off the map flag on every other
 * trip, then draws stored coordinates at once. If none are stored, it starts a ConnectionManager
 * request whose Success or Failed handler runs on the main thread and draws the route or shows an
 * alert. The isNavigating flag stops back, sixty-days, swipe and full-screen actions from starting
 * a second navigation while one is awaited. The updatingMap flag turns away new map requests until
 * the current one ends, and leaving the page cancels a pending request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MileageBook.Approval.Forms.Connection;
using MileageBook.Approval.Forms.Data;
using MileageBook.Approval.Forms.UI;
using MileageBook.Approval.Forms.Utilities;
using MileageBook.Approval.Forms.Controls;
using Xamarin.Forms.Maps;
using MileageBookApprovalApp;

namespace MileageBook.Approval.Forms
{
    public partial class TripsForm : ContentPage
    {
        /// <summary>
        /// Set before each awaited navigation and cleared after it, so repeated taps during a page
        /// transition return early.
        /// </summary>
        bool isNavigating;
        public TripReport Report { get; private set; }
        MBMap mapView;
        MapSpan mapSpan;
        MBListView listView;

        public MBActivityIndicatorView ActivityView { get; private set; }

        /// <summary>
        /// Trip last passed to UpdateMap; the coordinate handlers read it, and the full-screen
        /// button does nothing while it is null.
        /// </summary>
        Trip selectedMapTrip;

        /* ----------------------------------------------------------------- */
        public TripsForm(TripReport report)
        {
            TrackerManager.Track("Trips form opened",
                "ReportID", report.ReportID.ToString());
            Report = report;
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            ActivityView = new MBActivityIndicatorView();
            ActivityView.Text = LocalizationManager.GetString("TripLoadingCoordinates");

            // Back tap: clears the drawn route, then pops the page under the isNavigating guard,
            // the same steps as GoBack.
            var backButtonTapped = new TapGestureRecognizer();
            backButtonTapped.Command = new Command(async () =>
            {
                if (isNavigating)
                {
                    return;
                }

                if(mapView != null) mapView.ClearRoute = true;

                isNavigating = true;
                await this.NavigateBack();
                isNavigating = false;
            });

            var sixtyDaysButtonTapped = new TapGestureRecognizer();
            sixtyDaysButtonTapped.Command = new Command(async () =>
            {
                if (isNavigating)
                {
                    return;
                }

                isNavigating = true;
                await this.NavigateTo(new SixtyDaysRuleSheetForm(Report));
                isNavigating = false;
            });

            // The sixty-days header button appears only when the report has at least one rule
            // sheet item; otherwise the header gets null for both its image and its gesture.
            bool hasSixtyDays = SixtyDaysRuleSheetTotalItem.GetItems(Report.ReportID).Count > 0;

            MBPageHeader header = MBPageHeader.Create(LocalizationManager.GetString("TripsFormTitle"), ImageSources.BackButton, backButtonTapped, hasSixtyDays ? ImageSources.SixtyDaysRuleButton : null, hasSixtyDays ? sixtyDaysButtonTapped : null);

            // Initial view of a fixed centre with a 200 km radius, shown until a trip's route is
            // drawn.
            mapSpan = MapSpan.FromCenterAndRadius(
                new Position(56.1709805, 9.55159279999998), Xamarin.Forms.Maps.Distance.FromKilometers(200));

            mapView = new MBMap(mapSpan)
            {
                IsShowingUser = false,
                HeightRequest = 200,
                WidthRequest = DisplaySize.Width,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            mapView.Update = true;
            Button mapFullScreenButton = new Button()
            {
                Image = "icon_expand_map.png",
                BackgroundColor = Color.Transparent,
                WidthRequest = 30,
                HeightRequest = 30,
            };
            mapFullScreenButton.Clicked += MapFullScreenButton_Clicked;

            MBRelativeLayout mapArea = new MBRelativeLayout()
            {
                Padding = 0,
                WidthRequest = DisplaySize.Width,
                HeightRequest = 200,
            };

            // The map fills the parent's width at a fixed 200 height, matching the height
            // requested for mapArea.
            mapArea.Children.Add(mapView,
            Constraint.RelativeToParent((RelativeLayout p) => { return 0; }), Constraint.RelativeToParent((RelativeLayout p) => { return 0; }),
            Constraint.RelativeToParent((RelativeLayout p) => { return p.Width; }), Constraint.RelativeToParent((RelativeLayout p) => { return 200; }));

            // The 30x30 button sits 40 in from the right and bottom edges, leaving a 10-unit
            // margin; with a parent 360 wide and 200 high it lands at x 320, y 160.
            mapArea.Children.Add(mapFullScreenButton,
            Constraint.RelativeToParent((RelativeLayout p) => { return p.Width - 40; }), Constraint.RelativeToParent((RelativeLayout p) => { return p.Height - 40; }),
            Constraint.RelativeToParent((RelativeLayout p) => { return 30; }), Constraint.RelativeToParent((RelativeLayout p) => { return 30; }));

            // The activity view positions itself within the map area through its own XValue and
            // YValue.
            mapArea.Children.Add(ActivityView,
            Constraint.RelativeToParent((RelativeLayout p) => { return ActivityView.XValue(p); }), Constraint.RelativeToParent((RelativeLayout p) => { return ActivityView.YValue(p); }));

            listView = new MBListView()
            {
                BackgroundColor = Color.Transparent,
                WidthRequest = DisplaySize.Width,
                HeightRequest = DisplaySize.Height,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // Each row is a new TripCell given this page and the report, so the cell can reach the
            // page's public members.
            listView.ItemTemplate = new DataTemplate(() => {
                return NewTripCell();
            });
            listView.GroupHeaderTemplate = new DataTemplate(typeof(TripGroupCell));
            listView.IsGroupingEnabled = true;
            listView.HasUnevenRows = true;
            listView.SeparatorVisibility = SeparatorVisibility.None;
            listView.SelectionMode = ListViewSelectionMode.None;
            // Grouping needs an outer collection of lists; MakeList supplies one TripGroup per
            // start day.
            listView.ItemsSource = MakeList();

            StackLayout listLayout = new StackLayout()
            {
                Padding = new Thickness(0, 0, 0, 0),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Children = { mapArea, listView }
            };

            MBStackLayout rootLayout = new MBStackLayout()
            {
                Padding = UIConstants.RootLayoutPadding,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Children = {header,listLayout}
            };
            // A downward swipe leaves the page the same way as the back button.
            rootLayout.Swipe += async (s, e) =>
            {
                if (e.Direction == Controls.SwipeDirection.Down)
                {
                    GoBack();
                }
            };

            this.SetMBBackground();
            Content = rootLayout;
        }

        async void MapFullScreenButton_Clicked(object sender, EventArgs e)
        {
            if (selectedMapTrip == null || isNavigating)
                return;
            isNavigating = true;
            await this.NavigateTo(new MapForm(selectedMapTrip));
            isNavigating = false;
        }

        public void UpdateMap(Trip trip)
        {
            // While a fetch is pending, a request for any trip is ignored entirely, including the
            // hiding of other trips' maps.
            if (updatingMap)
            {
                return;
            }

            //Hide all other maps if shown
            foreach (List<Trip> tripGroup in listView.ItemsSource)
            {
                foreach (Trip otherTrip in tripGroup)
                {
                    if (otherTrip.ID != trip.ID && otherTrip.IsMapShown)
                    {
                        otherTrip.IsMapShown = false;
                        otherTrip.ForceIsMapShownChanged();
                    }
                }
            }
            

            // Set before both branches: the local branch clears it at once, while the download
            // branch leaves it set until OnConnectionSucceeded or Connection_Failed clears it.
            updatingMap = true;
            selectedMapTrip = trip;
            mapView.Trip = selectedMapTrip;

            // Coordinates are looked up by UniqueID; the same lookup runs again after a successful
            // download.
            var coordinates = TripCoordinate.GetTripCoordinates(selectedMapTrip.UniqueID);
            if (coordinates.Count > 0)
            {
                mapView.UpdateMap(coordinates);

                // Only the local branch centres the camera; after a download the route is drawn
                // without CenterCamera.
                mapView.CenterCamera();

                updatingMap = false;
            }
            else
            {
                BeginGetCoordinates();
            }
        }

        TripCell NewTripCell()
        {
            return new TripCell(this, Report);
        }

        public async void GoBack() 
        {
            if (isNavigating)
            {
                return;
            }

            if (mapView != null) mapView.ClearRoute = true;
            isNavigating = true;
            await this.NavigateBack();
            isNavigating = false;
        }

        /// <summary>
        /// Drops the time of day, so a trip starting at 14:35 falls under midnight of that day and
        /// shares a group with every other trip from that day.
        /// </summary>
        DateTime DateOnly(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
        }

        /// <summary>
        /// The stored value is read as DateTime ticks before the time is stripped.
        /// </summary>
        DateTime DateOnly(long ticks)
        {
            return DateOnly(new DateTime(ticks));
        }

        ObservableCollection<List<Trip>> MakeList()
        {
            var list = new ObservableCollection<List<Trip>>();
            // With no report or no trip list, the list shows no groups.
            if (Report == null || Report.Trips == null)
            {
                return list;
            }
            try
            {
                // ToLookup keeps groups in the order each day first appears in Report.Trips, which
                // is not sorted here; trips on days A, B, A give group A with two trips, then
                // group B with one.
                var groups = Report
                .Trips.ToLookup(n => DateOnly(n.StartDateTimeTicks));

                foreach (var grp in groups)
                {
                    list.Add(new TripGroup(grp.Key, grp.ToList()));
                }
            }
            catch (Exception)
            {

            }

            return list;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Cancels the in-flight coordinate request and drops the reference, so a later Success
            // or Failed event for it finds no connection held by the page.
            if (connectionManager != null)
            {
                connectionManager.CancelRequest();
                connectionManager = null;
                ActivityView.IsVisible = false;
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// Holds the pending coordinate request so OnDisappearing can cancel it; each fetch
        /// replaces it with a new instance.
        /// </summary>
        ConnectionManager connectionManager;
        bool updatingMap;

        void BeginGetCoordinates()
        {
            ActivityView.Text = LocalizationManager.GetString("TripLoadingCoordinates");
            ActivityView.IsVisible = true;

            // Handlers are attached before the request starts so neither outcome is missed; the
            // request is made for the logged-in user and the selected trip.
            connectionManager = new ConnectionManager();
            connectionManager.Success += Connection_Success;
            connectionManager.Failed += Connection_Failed;
            connectionManager.GetTripCoordinates(App.AppStorage.LoggedInUser, selectedMapTrip);
        }

        private void Connection_Failed(object sender, FailedEventArgs e)
        {
            // The event may arrive off the UI thread, so view changes and the alert are marshalled
            // to the main thread.
            Device.BeginInvokeOnMainThread(()=> 
            {
                ActivityView.IsVisible = false;
                this.DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"),
                                           LocalizationManager.GetString("ConnectionFailedMessage"),
                                           LocalizationManager.GetString("ErrorButton"));

                // Clearing the flag lets the user request a map again after a failure.
                updatingMap = false;
            });
        }

        /// <summary>
        /// Lets synchronous code show an alert without awaiting it.
        /// </summary>
        async void ShowMessage(string caption, string msg, string button)
        {
            await this.DisplayAlert(caption, msg, button);
        }
        void OnConnectionSucceeded(ConnectionManager cm)
        {
            ActivityView.IsVisible = false;
            // A successful result is expected to have stored the coordinates, so they are read
            // again from TripCoordinate rather than from the response.
            if (cm.ResultXml.Result.Success)
            {
                var coordinates = TripCoordinate.GetTripCoordinates(selectedMapTrip.UniqueID);
                if (coordinates.Count > 0)
                {
                    mapView.UpdateMap(coordinates);
                }
                else
                {
                    // The server reported success but nothing is stored for this trip, so no route
                    // can be drawn.
                    ShowMessage(LocalizationManager.GetString("NoMapDataCaption"),
                                LocalizationManager.GetString("NoMapData"),
                                LocalizationManager.GetString("ErrorButton"));
                }
            }
            else
            {         
                // The result's error code is turned into message text by
                // ConnectionManager.FromResultErrorCode.
                ShowMessage(LocalizationManager.GetString("ErrorCaption"),
                           ConnectionManager.FromResultErrorCode(cm.ResultXml.Result.ErrorCode),
                           LocalizationManager.GetString("ErrorButton"));
            }
            // Cleared on every branch, so any finished download unblocks UpdateMap.
            updatingMap = false;
        }
        private void Connection_Success(object sender, EventArgs e)
        {
            // The sender is the ConnectionManager that raised the event, cast so its ResultXml can
            // be read.
            Device.BeginInvokeOnMainThread(() => {
                OnConnectionSucceeded((ConnectionManager)sender);
            });
        }
    }
}

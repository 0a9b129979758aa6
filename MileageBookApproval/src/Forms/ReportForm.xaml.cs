/*
 * Shows one trip report for approval: a header with a back tap, a grid of values bound to the
 * report, a web view with its calculation log, and reject and approve buttons. Approving asks for
 * confirmation, marks the report approved locally, then sends it through a ConnectionManager. That
 * manager's Success or Failed event is moved to the main thread, where the buttons are re-enabled,
 * the busy indicator hidden and the page either navigates back or shows an error. Rejecting opens
 * a comment form for the same report; when the page reappears with single-trip rejection on, the
 * report is reloaded by ID and the totals rewritten. The isNavigating flag is shared by the back
 * tap and both button handlers, so while one of them is awaiting, the others return at once.
 */
using MileageBook.Approval.Forms.Controls;
using MileageBookApprovalApp;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static MileageBook.Approval.Forms.UI.UIConstants;
using MileageBook.Approval.Forms.Connection;
using MileageBook.Approval.Forms.Utilities;
using MileageBook.Approval.Forms.UI;
using MileageBook.Approval.Forms.Data;

namespace MileageBook.Approval.Forms
{
    public partial class ReportForm : ContentPage
    {
        /// <summary>
        /// Set from the constructor argument and replaced in OnAppearing by a freshly loaded copy,
        /// so it may not be the object the labels were bound to.
        /// </summary>
        public TripReport Report { get; private set; }

        MBWebView browser;
        MBButton2 approveButton;
        MBButton2 rejectButton;
        MBLabel amountText;
        MBLabel distanceText;
        MBLabel tripsText;
        MBLabel rejectedTripsText;
        /// <summary>
        /// Set before an awaited navigation or dialog and cleared after it, so a second tap during
        /// the await is ignored instead of starting a second navigation.
        /// </summary>
        bool isNavigating;

        /// <summary>
        /// Reads and writes activityView, which is only created in Initialize, so this property
        /// must not be used before construction finishes; the setter touches IsVisible only when
        /// the value actually changes.
        /// </summary>
        public bool ShowActivityIndicator
        {
            get => activityView.IsVisible;
            set
            {
                if (activityView.IsVisible != value)
                { activityView.IsVisible = value; }
            }
        }

        MBActivityIndicatorView activityView;

        public ReportForm(TripReport report)
        {
            try
            {
                Initialize(report);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the whole page in code after InitializeComponent; every control is positioned in
        /// one relative layout that becomes the page Content at the end.
        /// </summary>
        void Initialize(TripReport report)
        {
            TrackerManager.Track("Report form opened", "ReportID", report.ReportID.ToString());
            Report = report;

            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // The back image in the header uses this command; the isNavigating guard makes
            // repeated taps during the back animation do nothing.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Command = new Command(async () =>
            {
                if (isNavigating) return;
                isNavigating = true;
                await this.NavigateBack();
                isNavigating = false;
            });

            var headerLayout =  MBPageHeader.Create(LocalizationManager.GetString("ReportFormTitle"), ImageSources.BackButton, tapGestureRecognizer);

            var informationHeader = MBTextBar.Create(LocalizationManager.GetString("InformationHeader"));
            var calculationHeader = MBTextBar.Create(LocalizationManager.GetString("CalculationHeader"));

            activityView = new MBActivityIndicatorView();

            // Each value label is bound by property-name string to the report, so a renamed
            // TripReport property would leave the label empty without any error at run time.
            var periodLabel = new MBLabel { Text = LocalizationManager.GetLabelString("PeriodLabel") };
            var periodValueLabel = new MBLabel();
            periodValueLabel.BindingContext = Report;
            periodValueLabel.SetBinding(Label.TextProperty, "FromToDateString");

            var nameLabel = new MBLabel { Text = LocalizationManager.GetLabelString("NameLabel") };
            var nameValueLabel = new MBLabel();
            nameValueLabel.BindingContext = Report;
            nameValueLabel.SetBinding(Label.TextProperty, "UserName");

            var amountLabel = new MBLabel { Text = LocalizationManager.GetLabelString("TotalAmountLabel") };
            amountText = new MBLabel();
            amountText.BindingContext = Report;
            amountText.SetBinding(Label.TextProperty, "TotalAmountString");

            var distanceLabel = new MBLabel { Text = LocalizationManager.GetLabelString("TotalDistanceLabel") };
            distanceText = new MBLabel();
            distanceText.BindingContext = Report;
            distanceText.SetBinding(Label.TextProperty, "TotalDistanceString");

            var tripsLabel = new MBLabel { Text = LocalizationManager.GetLabelString("TripsLabel") };
            tripsText = new MBLabel();
            tripsText.BindingContext = Report;
            tripsText.SetBinding(Label.TextProperty, "TotalTripsString");

            // rejected trips row
            var rejectedTripsLabel = new MBLabel { Text = "Antal afviste ture" };
            // Created and bound always, but only placed in the grid when single-trip rejection is
            // allowed; OnAppearing writes to it either way.
            rejectedTripsText = new MBLabel();
            rejectedTripsText.BindingContext = Report;
            rejectedTripsText.SetBinding(Label.TextProperty, "TotalRejectedTripsString");

            // Two auto-sized columns hold caption and value; rows are filled in order period,
            // name, amount, distance, trips and optionally rejected trips.
            var grid = new Grid
            {
                Padding = new Thickness(10, 5, 10, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            },
                ColumnDefinitions =
            {
                new ColumnDefinition{ Width = GridLength.Auto },
                new ColumnDefinition{ Width = GridLength.Auto }
            }
            };

            grid.Children.Add(periodLabel, 0, 1, 0, 1);
            grid.Children.Add(periodValueLabel, 1, 2, 0, 1);

            grid.Children.Add(nameLabel, 0, 1, 1, 2);
            grid.Children.Add(nameValueLabel, 1, 2, 1, 2);

            grid.Children.Add(amountLabel, 0, 1, 2, 3);
            grid.Children.Add(amountText, 1, 2, 2, 3);

            grid.Children.Add(distanceLabel, 0, 1, 3, 4);
            grid.Children.Add(distanceText, 1, 2, 3, 4);

            grid.Children.Add(tripsLabel, 0, 1, 4, 5);
            grid.Children.Add(tripsText, 1, 2, 4, 5);

            // Row index 5 is used only here, placing the rejected-trips row below the trips row.
            if (MileageBookApprovalApp.App.Settings.AllowSingleTripRejection)
            {
                grid.Children.Add(rejectedTripsLabel, 0, 1, 5, 6);
                grid.Children.Add(rejectedTripsText, 1, 2, 5, 6);
            }

            // The web view is display-only: it is disabled and input-transparent, and a null
            // calculation log is turned into an empty HTML string rather than passed on.
            browser = new MBWebView
            {
                HeightRequest = WebViewHeight,
                WidthRequest = WebViewWidth,
                BackgroundColor = AppDevice.OnPlatform<Xamarin.Forms.Color>(Xamarin.Forms.Color.Transparent,
                        Xamarin.Forms.Color.Transparent, Xamarin.Forms.Color.FromHex("#254b81")),
                InputTransparent = true,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.Center,
                Source = MBWebView.CreateHtmlSource(Report.CalculationLog == null ? "" : Report.CalculationLog)
            };

            // Wraps the browser in a padded vertical stack sized to 80 percent of the display
            // width.
            var webViewLayout = new StackLayout
            {
                WidthRequest = DisplaySize.Width * 0.8,
                Padding = new Thickness(10, 5, 10, 5),
                Orientation = StackOrientation.Vertical,
                Children =
            {
                browser
            }
            };

            rejectButton = new MBButton2
            {
                Text = LocalizationManager.GetString("ButtonReject"),
                TextColor = Xamarin.Forms.Color.White,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundResource = ImageSources.UniversalButton,
            };

            approveButton = new MBButton2
            {
                Text = LocalizationManager.GetString("ButtonApprove"),
                TextColor = Xamarin.Forms.Color.White,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundResource = ImageSources.UniversalButton,
            };

            // The flag stays set while the confirmation dialog is open; if the user says no,
            // nothing is sent and the flag is cleared.
            approveButton.Clicked += async (sender, e) =>
            {
                if (isNavigating) return;
                isNavigating = true;
                if (await DisplayAlert(LocalizationManager.GetString("ApproveCaption"),
                LocalizationManager.GetString("ApproveText"), LocalizationManager.GetString("ApproveYes"),
                LocalizationManager.GetString("ApproveNo")))
                {
                    TrackerManager.Track("Report approved", "ReportID", report.ReportID.ToString());
                    // BeginConnect returns as soon as the request starts, so the flag is cleared
                    // before the server answers; the buttons disabled inside BeginConnect are what
                    // prevent a second approval meanwhile.
                    BeginConnect();
                }
                isNavigating = false;
            };

            rejectButton.Clicked += async (sender, e) =>
            {
                if (isNavigating) return;
                isNavigating = true;

                // The comment form gets the same report; on return, OnAppearing reloads it so
                // totals reflect any rejection made there.
                await this.NavigateTo(new RejectCommentForm(Report));
                isNavigating = false;
            };

            var buttonLayout = new MBButtonLayout(rejectButton, approveButton);

            // On the first platform value the top padding is 0 when IsiPhoneX is true and 20
            // otherwise; the other two platform values are 0.
            var layout = new MBRelativeLayout
            {
                WidthRequest = DisplaySize.Width,
                HeightRequest = DisplaySize.Height,
                Padding = new Thickness(0, AppDevice.OnPlatform(AppDevice.IsiPhoneX ? 0 : 20, 0, 0), 0, 0),
                VerticalOptions = LayoutOptions.Start
            };

            // Each block below is anchored to the bottom edge of the one above it (v.Y +
            // v.Height), so changing the height of one block moves everything under it.
            layout.Children.Add(headerLayout, Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => headerLayout.YConstraint));
            layout.Children.Add(informationHeader, Constraint.RelativeToParent(p => 0), Constraint.RelativeToView(headerLayout,
                (p, v) => v.Y + v.Height));
            layout.Children.Add(grid, Constraint.RelativeToParent(p => DefaultTopPadding), Constraint.RelativeToView(informationHeader,
                 (p, v) => v.Y + v.Height + DefaultLeftPadding));
            layout.Children.Add(calculationHeader, Constraint.RelativeToParent(p => 0), Constraint.RelativeToView(grid,
                 (p, v) => v.Y + v.Height + DefaultLeftPadding));
            // Centred horizontally: with a parent width of 400 and WebViewWidth of 300, the x
            // position is (400 − 300) / 2 = 50.
            layout.Children.Add(webViewLayout, Constraint.RelativeToParent(p => (p.Width - WebViewWidth) / 2),
                Constraint.RelativeToView(calculationHeader, (p, v) => v.Y + v.Height + DefaultLeftPadding),
                Constraint.RelativeToParent(p => WebViewWidth), Constraint.RelativeToParent(p => WebViewHeight));
            // Before the button layout is measured its Width is 0 or less, so an estimated width
            // is used; with a display width of 400 and DefaultPadding of 10 that is 400 × 0.8 + 20
            // = 340, giving x = (400 − 340) / 2 = 30 for a 400-wide parent.
            layout.Children.Add(buttonLayout, Constraint.RelativeToParent(p =>
            {
                var width = buttonLayout.Width;
                if (width <= 0)
                {
                    width = DisplaySize.Width * 0.8 + 2 * DefaultPadding;
                }
                return (p.Width - width) / 2;
            }), Constraint.RelativeToParent(p => p.Height - ButtonHeight - DefaultBottomPadding));
            // The indicator view computes its own position from the parent size.
            layout.Children.Add(activityView, Constraint.RelativeToParent(p => activityView.XValue(p)),
                Constraint.RelativeToParent(p => activityView.YValue(p)));

            // Only a left-to-right swipe has an effect, and it goes back without checking
            // isNavigating.
            layout.Swipe += (s, e) =>
            {
                switch (e.Direction)
                {
                    case Controls.SwipeDirection.SwipeLeftToRight:
                        GoBack();
                        break;

                    default:
                        break;
                }
            };

            this.SetMBBackground();
            Content = layout;
        }

        /// <summary>
        /// We want to mimic pressing back button, but just this 1 form. Hence we cannot use back button.from Xamarin as back swiping is not disabled
        /// ref https://docs.microsoft.com/en-us/xamarin/gtk/user-interface/gestures/swipe-to-go-back
        /// </summary>
        public async void GoBack()
        {
            await this.NavigateBack();
        }

        /// <summary>
        /// Runs both on first display and on returning from the reject comment form.
        /// </summary>
        protected override void OnAppearing()
        {
            // Reloading happens only with single-trip rejection on, since only then can the
            // report's totals change while this page is covered.
            if (Report != null && App.Settings.AllowSingleTripRejection)
            {
                // The fresh object replaces Report, but the labels' BindingContext still points at
                // the old instance, so their texts are set directly below.
                Report = MileageBook.Approval.Forms.Data.TripReport.GetTripReportFromReportID((int)Report.ReportID);

                amountText.Text = Report.TotalAmountString;
                distanceText.Text = Report.TotalDistanceString;
                tripsText.Text = Report.TotalTripsString;
                rejectedTripsText.Text = Report.TotalRejectedTripsString;
                // The web view source is rebuilt as well, with the same null-to-empty handling as
                // in Initialize; period and name are not refreshed.
                browser.Source = MBWebView.CreateHtmlSource(Report.CalculationLog == null ? "" : Report.CalculationLog);
            }

            base.OnAppearing();
        }

        /// <summary>
        /// Any exception from navigation is caught and dropped here, so it does not escape this
        /// async void method.
        /// </summary>
        async void DoNavigateBack()
        {
            try
            {
                await this.NavigateBack();
            }
            catch (Exception)
            {

            }

        }

        User GetUser()
        {
            return App.AppStorage.LoggedInUser;
        }

        /// <summary>
        /// Without a network the user only gets an alert; buttons stay enabled and the report's
        /// state is left unchanged.
        /// </summary>
        void BeginConnect()
        {
            if (!NetworkManager.IsNetworkAvailable())
            {
                DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"),
                    LocalizationManager.GetString("ConnectionNoNetworkMessage"), LocalizationManager.GetString("ErrorButton"));
                return;
            }

            // The buttons stay disabled and the indicator visible until the Success or Failed
            // handler runs on the main thread.
            rejectButton.IsEnabled = false;
            approveButton.IsEnabled = false;
            ShowActivityIndicator = true;
            var cm = new ConnectionManager();
            cm.Success += Connection_Success;
            cm.Failed += Connection_Failed;

            // OK, the user might have approved the trip, but before a connection attempt succeeds, his/her connection to the internet
            // may be cut off. When that happens the app will then just return to the main page, and the user knows that the trip has 
            // not been sent.
            // So, how do we handle this properly?
            // When a connection attempt fails and the user decides to return to the main page, we don't do anything. I.e. we send no
            // further messages to the server. That means that the trip has the status Denied at the server even though the trip will
            // look approved to the user. Hence we should set the status of the trip before sending it to Approved from the start.

            Report.State = Data.ApprovalState.Approved;
            Report.Update();

            // The request uses the currently stored logged-in user; the result arrives later
            // through the handlers subscribed above.
            cm.Approve(GetUser(), Report);
        }

        /// <summary>
        /// The alert is not awaited, so the page starts navigating back while the alert is shown;
        /// the wait below returns after at most 200 ms whether or not navigation has finished.
        /// </summary>
        void OnConnectionFailed()
        {
            rejectButton.IsEnabled = true;
            approveButton.IsEnabled = true;
            ShowActivityIndicator = false;

            DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"),
                LocalizationManager.GetString("ConnectionFailedMessage"), LocalizationManager.GetString("ErrorButton"));
            this.NavigateBack().Wait(200);
        }

        /// <summary>
        /// UI controls may only be changed on the main thread, so the actual handling is queued
        /// there.
        /// </summary>
        void Connection_Failed(object sender, FailedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                OnConnectionFailed();
            });
        }

        /// <summary>
        /// A completed connection can still carry a server-side failure, so the result in ResultXml
        /// decides between leaving the page and showing an error.
        /// </summary>
        void OnConnectionSucceeded(ConnectionManager cm)
        {
            rejectButton.IsEnabled = true;
            approveButton.IsEnabled = true;

            if (cm.ResultXml.Result.Success)
            {
                this.NavigateBack().Wait(200);
                ShowActivityIndicator = false;
            }
            else
            {
                ShowActivityIndicator = false;
                // The server's error code is turned into a message by ConnectionManager; the page
                // stays open with the buttons enabled so the user can try again.
                DisplayAlert(LocalizationManager.GetString("ErrorCaption"), ConnectionManager.FromResultErrorCode(cm.ResultXml.Result.ErrorCode), LocalizationManager.GetString("ErrorButton"));
            }
        }

        void Connection_Success(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The sender is cast back to ConnectionManager because the result is read from the
                // manager that raised the event, the one created in BeginConnect.
                OnConnectionSucceeded((ConnectionManager)sender);
            });
        }
    }
}

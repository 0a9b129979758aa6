/*
 * Collects a reason for rejecting either a whole trip report or a single trip within a report; the
 * constructor used fixes which one. Init builds the label, the reason editor, the cancel and
 * reject buttons, and a spinner. In trip mode the editor is prefilled with any earlier rejection
 * reason. Reject refuses a blank reason, checks the network, disables both buttons and sends the
 * request through a new ConnectionManager. Its Success and Failed events are moved onto the main
 * thread. Only after the server reports success is local data changed: a report is marked rejected
 * and saved, or the trip's reject history is stored and the trip and its cell are refreshed. The
 * page then navigates back. A failure or an error result re-enables the buttons and shows an
 * alert.
 */
using System;

using MileageBook.Approval.Forms.Utilities;
using Xamarin.Forms;
using MileageBook.Approval.Forms.UI;
using MileageBook.Approval.Forms.Connection;
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Forms.Data;
using MileageBookApprovalApp;

namespace MileageBook.Approval.Forms
{
    public partial class RejectCommentForm : ContentPage
    {
        /// <summary>
        /// Which entity is rejected. It decides which request is sent, which local data changes on
        /// success and where navigation goes afterwards.
        /// </summary>
        private enum RejectType
        {
            Report,
            Trip,
        }

        public TripReport Report { get; private set; }
        public Trip Trip { get; set; }
        /// <summary>
        /// Earlier rejection of this trip within this report, used to prefill the editor; it may be
        /// null, as Init checks. Trip, TripRejectHistory and TripCell stay null in report mode.
        /// </summary>
        public TripRejectHistory TripRejectHistory { get; set; }
        public TripCell TripCell { get; set; }
        MBEditor reasonEditor;

        RejectCommentForm.RejectType rejectType;

        MBButton cancelButton;
        MBButton rejectButton;
        MBActivityIndicatorView activityView;

        /// <summary>
        /// Requires Init to have created activityView. The setter only writes when the visibility
        /// actually changes.
        /// </summary>
        public bool ShowActivityIndicator
        {
            get
            {
                return activityView.IsVisible;
            }
            set
            {
                if (activityView.IsVisible != value)
                {
                    activityView.IsVisible = value;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RejectCommentForm"/> class.
        /// </summary>
        public RejectCommentForm(Trip trip, TripReport report, TripCell tripCell = null)
        {
            this.Trip = trip;
            this.TripCell = tripCell;
            this.Report = report;
            // Loaded before Init runs, because Init reads it to prefill the editor.
            this.TripRejectHistory = TripRejectHistory.Get(trip.TripID, (int)report.ReportID);

            // Must be set before Init, which branches on it.
            rejectType = RejectType.Trip;

            Init();
        }

        public RejectCommentForm(TripReport report)
        {
            // Only Report is set in this mode; the trip-related properties stay null.
            rejectType = RejectType.Report;
            this.Report = report;

            Init();
        }
        /// <summary>
        /// Shared by both constructors and depends on rejectType and the properties they set.
        /// </summary>
        void Init()
        {
            TrackerManager.Track("Reject form opened");

            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            var headerLayout = MBPageHeader.Create(LocalizationManager.GetString("RejectFormTitle"), null, null, null, null);

            activityView = new MBActivityIndicatorView();

            var descrLabel = new MBLabel()
            {
                Text = LocalizationManager.GetString("ReasonLabel"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            // Description
            reasonEditor = new MBEditor()
            {
                BackgroundColor = UIConstants.EditorBackgroundColor,
                BackgroundResource = ImageSources.InputfieldBackground,
                IsEnabled = true,
                Keyboard = Keyboard.Text,
                HorizontalOptions = LayoutOptions.CenterAndExpand,

                HeightRequest = 300,
                WidthRequest = DisplaySize.Width,
            };

            if (rejectType == RejectType.Trip)
            {
                if (TripRejectHistory != null)
                {
                    // Lets the approver edit a reason already given for this trip instead of
                    // retyping it.
                    reasonEditor.Text = TripRejectHistory.Reason;
                }
            }

            reasonEditor.Focus();

            cancelButton = new MBButton()
            {
                Text = LocalizationManager.GetString("ButtonCancel"),
                HeightRequest = UIConstants.ButtonHeight,
            };
            cancelButton.Clicked += (sender, e) =>
            {
                GoBack();
            };

            rejectButton = new MBButton()
            {
                Text = LocalizationManager.GetString("ButtonReject"),
                HeightRequest = UIConstants.ButtonHeight,
            };
            rejectButton.Clicked += (sender, e) =>
            {
                // Empty or whitespace-only reasons are refused locally with an alert, and no
                // request is sent.
                if (string.IsNullOrWhiteSpace(reasonEditor.Text))
                {
                    DisplayAlert(LocalizationManager.GetString("ErrorCaption"), LocalizationManager.GetString("RejectCommentMissing"), LocalizationManager.GetString("ErrorButton"));
                    return;
                }

                // User has entered a comment. Update server.
                if (rejectType == RejectType.Report)
                {
                    // Report mode sends the whole report with the reason set as its comment.
                    TrackerManager.Track("Report rejected", "ReportID", this.Report.ReportID.ToString());

                    // Reject report
                    BeginRejectReportConnect(reasonEditor.Text);
                }
                else if (rejectType == RejectType.Trip)
                {
                    // Trip mode sends the report, the trip and the reason together.
                    TrackerManager.Track("Trip rejected", "TripID", this.Trip.TripID.ToString());

                    BeginRejectTripConnect(Trip, reasonEditor.Text);
                }
            };

            var buttonLayout = new MBButtonLayout(cancelButton, rejectButton);

            var dataStackLayout = new StackLayout()
            {
                WidthRequest = DisplaySize.Width * 0.8,
                Padding = new Thickness(10, 5, 10, 5),
                Orientation = StackOrientation.Vertical,
            };

            dataStackLayout.Children.Add(descrLabel);
            dataStackLayout.Children.Add(reasonEditor);


            var rootLayout = new MBRelativeLayout();


            rootLayout.Children.Add(headerLayout,
                xConstraint: Constraint.RelativeToParent((parent) =>
                {
                    return 0;
                }),
                yConstraint: Constraint.RelativeToParent((parent) =>
                {
                    return headerLayout.YConstraint;
                }));

            rootLayout.Children.Add(dataStackLayout,
                xConstraint: Constraint.RelativeToParent((parent) =>
                {
                    return UIConstants.DefaultLeftPadding;
                }),
                yConstraint: Constraint.RelativeToView(headerLayout, (parent, v) =>
                {
                    return v.Y + v.Height + UIConstants.DefaultTopPadding;
                }),
                widthConstraint: Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width - UIConstants.DefaultLeftPadding - UIConstants.DefaultRightPadding;
                }),
                heightConstraint: null);


            rootLayout.Children.Add(buttonLayout,
                xConstraint: Constraint.RelativeToParent((parent) =>
                {
                    // Before the first layout pass the button row can report a width of 0 or less.
                    // It is then estimated as 80% of the display width plus two default paddings.
                    // For example, a 400-unit display with padding 10 gives 320 + 20 = 340, and x
                    // = (parent.Width − 340) / 2.
                    var w = buttonLayout.Width;

                    if (w <= 0)
                    {
                        // Use window size.
                        w = DisplaySize.Width * 0.8 + (2 * UIConstants.DefaultPadding);
                    }

                    return (parent.Width - w) / 2;
                }),
                yConstraint: Constraint.RelativeToParent((parent) =>
                {
                    // Pins the button row to the bottom of the page, above the bottom padding.
                    return parent.Height - UIConstants.ButtonHeight - UIConstants.DefaultBottomPadding;
                }), widthConstraint: null, heightConstraint: null);


            rootLayout.Children.Add(activityView,
                xConstraint: Constraint.RelativeToParent((p) =>
                {
                    return activityView.XValue(p);
                }),
                yConstraint: Constraint.RelativeToParent((p) =>
                {
                    return activityView.YValue(p);
                }));

            // A left-to-right swipe goes back just like the cancel button, without sending
            // anything.
            rootLayout.Swipe += async (object s, SwipeEventArgs e) =>
            {
                if (e.Direction == Controls.SwipeDirection.SwipeLeftToRight)
                {
                    // This is a dual gesture so that the Form can swipe back.
                    await this.NavigateBack();
                }
            };

            this.SetMBBackground();
            Content = rootLayout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Async void wrapper so the cancel button's Clicked handler can start navigation without
        /// awaiting it.
        /// </summary>
        async void GoBack()
        {
            await this.NavigateBack();
        }
        
        /// <summary>
        /// Called only after a successful rejection. Exceptions raised by navigation are caught and
        /// dropped, so they do not escape this async void method.
        /// </summary>
        async void DoNavigateBack()
        {
            try
            {
                // A rejected report returns to the root form.
                if (rejectType == RejectType.Report)
                {
                    await this.NavigateBackToRoot();
                    return;
                }

                // Return to previous form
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


        void BeginRejectReportConnect(string reason)
        {
            // Checked before any button state changes; with no network only an alert is shown and
            // both buttons stay enabled.
            if (NetworkManager.IsNetworkAvailable() == false)
            {
                DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"), LocalizationManager.GetString("ConnectionNoNetworkMessage"), LocalizationManager.GetString("ErrorButton"));
                return;
            }

            // Both buttons stay disabled until the success or failure handler re-enables them, so
            // a second request cannot start and the page cannot be left while one is pending.
            rejectButton.IsEnabled = false;
            cancelButton.IsEnabled = false;
            ShowActivityIndicator = true;

            var cm = new ConnectionManager();
            cm.Success += Connection_Success;
            cm.Failed += Connection_Failed;

            // The request sends the report's comment; the report is marked rejected and saved
            // locally only once the server has recorded the rejection.
            Report.RejectComment = reason;

            // A new ConnectionManager is created for each attempt, with this page's handlers
            // attached.
            cm.Reject(GetUser(), Report);
        }

        void OnConnectionFailed()
        {
            rejectButton.IsEnabled = true;
            cancelButton.IsEnabled = true;
            // Restores the page so the user can retry or cancel.
            ShowActivityIndicator = false;
            DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"), LocalizationManager.GetString("ConnectionFailedMessage"), LocalizationManager.GetString("ErrorButton"));
        }

        void Connection_Failed(object sender, FailedEventArgs e)
        {
            // The event may be raised off the UI thread, so button, spinner and alert updates run
            // on the main thread.
            Device.BeginInvokeOnMainThread(() => OnConnectionFailed());
        }

        private async void ShowErrorMessage(string msg)
        {
            await DisplayAlert(LocalizationManager.GetString("ErrorCaption"), msg, LocalizationManager.GetString("ErrorButton"));
        }

        void OnConnectionSucceeded(ConnectionManager cm)
        {
            // In case cancel is pressed but we're back at the connection.
            rejectButton.IsEnabled = true;
            cancelButton.IsEnabled = true;

            if (cm.ResultXml.Result.Success)
			{
                if (rejectType == RejectType.Report)
                {
                    // Local state changes only after the server has confirmed the rejection.
                    Report.State = ApprovalState.Rejected;

                    // Update DB with changes
                    Report.Update();
                }
                else
                {
                    // Reject trip
                    TripRejectHistory.UpdateOrCreate(Trip.TripID, (int)Report.ReportID, reasonEditor.Text);

                    // Force new calculation of is rejected since tripReportHistory has changed.
                    Trip.ForceIsRejectedChanged();
                    // Update trip size since the new is rejected will have affected the size. The
                    // form opened from a trip's own page has no cell.
                    TripCell?.ForceUpdateSize();
                }

                // DoNavigateBack is async void and is not awaited, so the spinner is hidden as
                // soon as navigation has started.
                DoNavigateBack();
                ShowActivityIndicator = false;
			}
			else
			{
                rejectButton.IsEnabled = true;
                cancelButton.IsEnabled = true;
                ShowActivityIndicator = false;
                // The server's error code is turned into a readable message; the page stays open
                // for another attempt.
                ShowErrorMessage(ConnectionManager.FromResultErrorCode(cm.ResultXml.Result.ErrorCode));
			}
        }

        void Connection_Success(object sender, EventArgs e)
        {
            // The sender is cast back to ConnectionManager so its ResultXml can be read on the
            // main thread.
            Device.BeginInvokeOnMainThread(() => OnConnectionSucceeded((ConnectionManager)sender));
        }

        void BeginRejectTripConnect(Trip trip, string reason)
        {
            if (NetworkManager.IsNetworkAvailable() == false)
            {
                DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"), LocalizationManager.GetString("ConnectionNoNetworkMessage"), LocalizationManager.GetString("ErrorButton"));
                return;
            }

            rejectButton.IsEnabled = false;
            cancelButton.IsEnabled = false;
            ShowActivityIndicator = true;

            var cm = new ConnectionManager();
            cm.Success += Connection_Success;
            cm.Failed += Connection_Failed;

            // Trip rejections send the reason as an argument rather than on the report. The local
            // reject history is written only in OnConnectionSucceeded.
            cm.RejectTrip(GetUser(), Report, trip, reason);
        }
    }
}

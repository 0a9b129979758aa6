/*
 * Shows the trip reports waiting for approval, lets the user open one, refresh the list, or pick
 * About, Settings, Synchronize or Log off from a header menu. Both pull-to-refresh and the
 * Synchronize entry go through BeginSynchronization, which checks the logged-in user and the
 * network, then logs in through a new ConnectionManager. Its Success and Failed events are moved
 * to the main thread, where CompleteRefreshReports ends the pull-refresh state and
 * UpdateReportList reloads the list. The isNavigating flag blocks overlapping menu or row taps
 * while a navigation is awaited. The isRefreshingReportListView flag blocks a second sync during a
 * pull refresh and drives the refresh command's CanExecute.
 */
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Forms.Data;
using MileageBook.Approval.Forms.UI;
using MileageBook.Approval.Forms.Utilities;
using MileageBook.Approval.Forms.Connection;
using MileageBookApprovalApp;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace MileageBook.Approval.Forms
{
	public partial class ReportsForm : ContentPage
	{
        /// <summary>
        /// The same name is used for the ItemsSource binding path and for the change notification
        /// in UpdateReportList, so it must match the Reports property.
        /// </summary>
        public const string BIND_REPORTS = "Reports";

        public ReportsForm()
		{
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();


            // The chosen menu entry is matched by comparing strings with these localized values,
            // so each label must differ from the others and from the cancel text.
            var MENU_ABOUT = LocalizationManager.GetString("MenuAbout");
            var MENU_SYNCHRONIZE = LocalizationManager.GetString("MenuSynchronize");
            var MENU_SUBSTITUTE = LocalizationManager.GetString("MenuSubstitute");
            var MENU_LOGOFF = LocalizationManager.GetString("MenuLogoff");
            var MENU_SETTINGS = LocalizationManager.GetString("SettingsFormTitle");

            var centerMenuTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(async () =>
                {
                    // This flag is shared with the row-selection handler, so a second tap does
                    // nothing while the first is still awaiting a sheet or a page push.
                    if (isNavigating)
                        return;
                    isNavigating = true;
                    
                    var menu = MENU_SYNCHRONIZE;

                    var user = User.GetFingerprintUser();

                    var supportedUser = false;

                    // Settings is offered only if the device supports fingerprint or face
                    // recognition, and the logged-in email, lower-cased, does not contain
                    // "appstoreapprovalreview", and the user is not an AD account. The stored
                    // fingerprint user must also be absent or the same user. For example, a stored
                    // fingerprint user with ID 5 while user 7 is logged in gives false and the
                    // three-entry menu.
                    if ((DeviceInfo.SupportsFingerprint() || DeviceInfo.SupportsFaceRecognition()) && !App.AppStorage.LoggedInUser.EmailAddress.ToLower().Contains("appstoreapprovalreview") && !App.AppStorage.LoggedInUser.IsADAccount)
                        supportedUser = user == null || user.ID == App.AppStorage.LoggedInUser.ID;

                    var values = new string[] { };

                    if (supportedUser)
                    {
                        values = new string[] { MENU_ABOUT, MENU_SETTINGS, MENU_SYNCHRONIZE, MENU_LOGOFF };
                    }
                    else
                    {
                        values = new string[] { MENU_ABOUT, MENU_SYNCHRONIZE, MENU_LOGOFF };
                    }

                    // The returned text is compared with the entries below; cancelling gives a
                    // value that matches none of them, so only the flag reset at the end runs.
                    menu = await DisplayActionSheet(LocalizationManager.GetString("MenuCaption"), LocalizationManager.GetString("ButtonCancel"), null, values);

                    // This check is separate from the chain below; once Settings is chosen, menu
                    // equals none of the other entries, so the chain does nothing.
                    if (menu == MENU_SETTINGS)
                    {
                        await this.NavigateTo(new SettingsForm());
                    }

                    if (menu == MENU_ABOUT)
                    {
                        await this.NavigateTo(new AboutForm());
                    }
                    else if (menu == MENU_SYNCHRONIZE)
                    {
                        // A pull refresh is already syncing, so the manual request is dropped; the
                        // flag is reset here because this early return skips the reset at the end.
                        if (isRefreshingReportListView)
                        {
                            isNavigating = false;
                            return;
                        }

                        TrackerManager.Track("Synchronize clicked");

                        // Passing true shows the activity indicator, while pull refresh passes
                        // false because the list shows its own spinner. The call returns before
                        // the sync finishes, and the result arrives through the connection event
                        // handlers.
                        BeginSynchronization(true);
                    }
                    else if (menu == MENU_SUBSTITUTE)
                    {
                        await Navigation.PushAsync(new SubstituteForm());
                    }
                    else if (menu == MENU_LOGOFF)
                    {
                        App.Logout();

                        var form = new LoginForm();

                        // The login page is inserted below this page and then this page is popped,
                        // so the stack ends on the login page instead of keeping the reports page
                        // under it.
                        Navigation.InsertPageBefore(form, this);
                        GoBack();
                    }

                    isNavigating = false;
                })
            };


            // The options-menu image in the header is the only place the menu tap is wired.
            headerLayout = MBPageHeader.Create(LocalizationManager.GetString("ReportsFormTitle"), null, null, ImageSources.OptionsMenuButton, centerMenuTap);


            activityView = new MBActivityIndicatorView();


            // The height takes away the header height and a platform offset from
            // AppDevice.OnPlatform(20, 0, 0); the same offset is used in the layout constraint
            // below.
            listViewReports = new MBListView
            {
                RowHeight = UIConstants.ReportsListViewRowHeight,
                WidthRequest = DisplaySize.Width,
                HeightRequest = DisplaySize.Height - UIConstants.PageHeaderHeight - AppDevice.OnPlatform(20, 0, 0),
                BackgroundColor = Color.Transparent,
                VerticalOptions = Xamarin.Forms.LayoutOptions.StartAndExpand,
                IsPullToRefreshEnabled = true,
                SelectionMode = ListViewSelectionMode.Single,
                SeparatorVisibility = SeparatorVisibility.None,
            };

            // The binding set further down replaces this value, and each time it reads Reports it
            // runs a new query.
            listViewReports.ItemsSource = GetTripReports();
            listViewReports.ItemTemplate = new DataTemplate(() => NewTripReportCell());
            listViewReports.RefreshCommand = RefreshReportsCommand;
            listViewReports.ItemSelected += async (sender, e) =>
            {
                // Clearing SelectedItem below raises ItemSelected again with null, and this check
                // ends that second call.
                if (e.SelectedItem == null)
                    return;

                if (isNavigating)
                    return;

                isNavigating = true;

                // The cast holds because the items come from the Reports list of TripReport.
                var item = (TripReport)e.SelectedItem;

                ((ListView)sender).SelectedItem = null;    //de-select the row

                // The selected report is handed to the trips page, and the row has already been
                // deselected so the same report can be tapped again.
                var form = new TripsForm(item);

                await this.NavigateTo(form);

                isNavigating = false;
            };

            // With the page as binding context, the paths "Reports" and "ReportListEmpty" resolve
            // to this page's properties.
            listViewReports.BindingContext = this;

            listViewReports.SetBinding(ItemsView<Cell>.ItemsSourceProperty, BIND_REPORTS);

            // This is only the starting visibility; the binding below updates it whenever
            // UpdateReportList raises ReportListEmpty.
            noDataLabel = new MBLabel
            {
                IsVisible = ReportListEmpty,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                Text = LocalizationManager.GetString("NoWaitingTripReports")
            };

            noDataLabel.BindingContext = this;

            noDataLabel.SetBinding(VisualElement.IsVisibleProperty, "ReportListEmpty");

            var relativeLayout = new MBRelativeLayout();

            relativeLayout.Children.Add(
                    headerLayout,
                    Constraint.RelativeToParent(p => 0),
                    Constraint.RelativeToParent(p => headerLayout.YConstraint)
            );

            relativeLayout.Children.Add(
                listViewReports,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToView(headerLayout, (p, v) => v.Y + v.Height),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height - headerLayout.Height - AppDevice.OnPlatform(20, 0, 0))
            );

            relativeLayout.Children.Add(
                activityView,
                Constraint.RelativeToParent(p => activityView.XValue(p)),
                Constraint.RelativeToParent(p => activityView.YValue(p))
            );

            relativeLayout.Children.Add(
                noDataLabel,
                Constraint.RelativeToParent(p => 5),
                Constraint.RelativeToParent(p => {
                    // Before the label is measured its height is not positive, so 20 is used; with
                    // a parent 600 high that puts the label at (600 - 20) / 2 = 290.
                    var height = noDataLabel.Height;
                    if (height <= 0)
                        height = 20;
                    return (p.Height - height) / 2;
                }),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.Constant(60)
            );
            
            this.SetMBBackground();

            Content = relativeLayout;
        }

        bool isNavigating;
        MBLabel noDataLabel;
        ListView listViewReports;
        MBActivityIndicatorView activityView;
        bool isRefreshingReportListView;
        Command refreshReportsCommand;

        MBPageHeader headerLayout;
        /// <summary>
        /// Nothing is cached, so Reports and ReportListEmpty each trigger their own query.
        /// </summary>
        List<TripReport> GetTripReports()
        {
            return TripReport.GetWaitingTripReports();
        }

        public List<TripReport> Reports
        {
            get
            {
                return GetTripReports();
            }
        }

        public bool ReportListEmpty
        {
            get
            {
                // Each read runs the query again through Reports.
                return Reports.Count == 0;
            }
        }

        TripReportCell NewTripReportCell()
        {
            return new TripReportCell(this);
        }

        public Command RefreshReportsCommand
        {
            get
            {
                // The command is created on first use; CanExecute is false while a pull refresh
                // runs, and every change to that flag is followed by ChangeCanExecute.
                return refreshReportsCommand ?? (refreshReportsCommand = new Command(ExecuteRefreshReportsCommand, () =>
                {
                    return !isRefreshingReportListView;
                }));
            }
        }

        async void ExecuteRefreshReportsCommand()
        {
            // Tracking happens before the guard, so refreshes that are ignored are counted too.
            TrackerManager.Track("Pull to refresh used");

            if (isRefreshingReportListView)
                return;

            isRefreshingReportListView = true;
            RefreshReportsCommand.ChangeCanExecute();

            BeginSynchronization(false);
        }

        void CompleteRefreshReports()
        {
            // The guard means a sync started from the menu, where the flag is false, leaves the
            // list alone, so every way out of a sync can call this.
            if (isRefreshingReportListView)
            {
                isRefreshingReportListView = false;
                RefreshReportsCommand.ChangeCanExecute();
                // EndRefresh stops the list's pull-to-refresh spinner.
                listViewReports.EndRefresh();
            }
        }

        public void UpdateReportList()
        {
            // ItemsSource is set directly, and Reports is also raised so the binding reads it
            // again; ReportListEmpty updates the empty-list label.
            listViewReports.ItemsSource = GetTripReports();
            OnPropertyChanged("ReportListEmpty");
            OnPropertyChanged(BIND_REPORTS);
        }

        void CheckForNotifications()
        {
            // The sync is only started here, and the flag is cleared before it finishes.
            if (App.NotificationReceived)
            {
                BeginSynchronization(true);
                App.NotificationReceived = false;
            }
        }

        public bool ShowActivityIndicator
        {
            get
            {
                return activityView.IsVisible;
            }
            set
            {
                activityView.IsVisible = value;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each appearance makes this page's navigation the one stored in App.
            App.Navigation = Navigation;

            UpdateReportList();

            CheckForNotifications();
            
            // Neither prompt is awaited; each shows a dialog only when its Settings flag asks for
            // one, and the answer is saved with App.Settings.Update.
            AskForFingerprint();

            AskForFaceRecognition();
        }

        async void AskForFingerprint()
        {
            if (Settings.AskToUseFingerprintLogin)
            {
                if (await DisplayAlert(LocalizationManager.GetString("AskToUseFingerprintLoginCaption"), LocalizationManager.GetString("AskToUseFingerprintLoginText"), LocalizationManager.GetString("Yes"), LocalizationManager.GetString("No")))
                {
                    App.Settings.UseFingerprintLogin = Settings.FingerprintLoginType.Yes;
                }
                else
                {
                    App.Settings.UseFingerprintLogin = Settings.FingerprintLoginType.No;
                }

                App.Settings.Update();
            }
        }

        async void AskForFaceRecognition()
        {
            if (Settings.AskToUseFaceRecognitionLogin)
            {
                if (await DisplayAlert(LocalizationManager.GetString("AskToUseFaceIDLoginCaption"), LocalizationManager.GetString("AskToUseFaceIDLoginText"), LocalizationManager.GetString("Yes"), LocalizationManager.GetString("No")))
                {
                    App.Settings.UseFingerprintLogin = Settings.FingerprintLoginType.Yes;
                }
                else
                {
                    App.Settings.UseFingerprintLogin = Settings.FingerprintLoginType.No;
                }

                App.Settings.Update();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button logs out before the default back handling runs.
            App.Logout();

            return base.OnBackButtonPressed();
        }

        async void GoBack()
        {
            try
            {
                // Any exception from PopAsync is caught and ignored, so this async void method
                // never throws.
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
            }
        }


        User GetUser()
        {
            return App.AppStorage.LoggedInUser;
        }

        public void BeginSynchronization(bool showProgress)
        {
            // Each precondition that fails shows an alert and calls CompleteRefreshReports, so a
            // pull refresh never stays stuck in its refreshing state.
            if (GetUser() == null)
            {
                DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"), LocalizationManager.GetString("ErrorLoginUserDoesNotExist"), LocalizationManager.GetString("ErrorButton"));

                CompleteRefreshReports();

                return;
            }

            if (!NetworkManager.IsNetworkAvailable())
            {
                DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"), LocalizationManager.GetString("ConnectionNoNetworkMessage"), LocalizationManager.GetString("ErrorButton"));

                CompleteRefreshReports();

                return;
            }

            ShowActivityIndicator = showProgress;

            // A new ConnectionManager is made for each sync, with both handlers attached before
            // Login, and the outcome is reported only through these events.
            var connectionManager = new ConnectionManager();
            connectionManager.Success += Connection_Success;
            connectionManager.Failed += Connection_Failed;

            connectionManager.Login(GetUser());
        }

        void Connection_Failed(object sender, FailedEventArgs e)
        {
            // The event may be raised off the UI thread, so the UI changes are run on the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                CompleteRefreshReports();

                ShowActivityIndicator = false;

                DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"), LocalizationManager.GetString("ConnectionFailedMessage"), LocalizationManager.GetString("ErrorButton"));
            });
        }

        void OnConnectionSucceeded(ConnectionManager cm)
        {
            CompleteRefreshReports();

            ShowActivityIndicator = false;

            // A connection can succeed while the server result reports an error; the error code is
            // turned into a message, and the list is reloaded in either case.
            if (!cm.ResultXml.Result.Success)
            {
                DisplayAlert(LocalizationManager.GetString("ErrorCaption"), ConnectionManager.FromResultErrorCode(cm.ResultXml.Result.ErrorCode), LocalizationManager.GetString("ErrorButton"));
            }
            
            UpdateReportList();
        }

        void Connection_Success(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The sender is cast so the result is read from the same ConnectionManager that
                // raised the event.
                OnConnectionSucceeded((ConnectionManager)sender);
            });
        }
    }
}

/*
 * Presents a login page with email and password entries and a login button centred over a
 * background image, and signs the user in through ConnectionManager. Leaving the email field, or
 * tapping login when the last user was an AD account with the same email, first asks the server
 * for the login type. For AD users an IAuthenticator obtains a token, and its displayable id
 * replaces the email before BeginLogin runs. BeginLogin looks for a stored User and then calls
 * Login when online or AutoLogin when offline. The Success and Failed handlers switch to the main
 * thread with Device.BeginInvokeOnMainThread before touching any control.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using ResultErrorCode = TalteLor.Approval.Xml.ResultErrorCode;
using MileageBook.Approval.Forms.Connection;
using MileageBook.Approval.Forms.Data;
using MileageBook.Approval.Forms.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Forms.UI;

namespace MileageBook.Approval.Forms
{
    public partial class LoginForm : ContentPage
    {
        /// <summary>
        /// These three strings are passed, with graphResourceUri, to IAuthenticator.Authenticate in
        /// Cm_LoginTypeFound.
        /// </summary>
        public static string clientId = "00000000-0000-0000-0000-000000000000";
        public static string authority = "https://login.windows.net/common";
        public static string returnUri = "http://mileagebookapprovalapp";

        MBActivityIndicatorView activityView;
        StackLayout loginBox;
        MBEntry emailEntry;
        MBEntry passwordEntry;
        MBButton2 loginButton;
        /// <summary>
        /// The user handed to ConnectionManager.Login: either a stored User found by GetUser or a
        /// new User built from the entry texts.
        /// </summary>
        User userAttemptingToLogin;
        /// <summary>
        /// Guard set by GetLoginType and cleared in Cm_LoginTypeFound and Connection_Failed, so a
        /// second lookup is ignored while one is running.
        /// </summary>
        bool isGettingLoginType;

        /// <summary>
        /// The getter reports only visibility, while the setter also disables the login button
        /// whenever the indicator shows and re-enables it when hidden.
        /// </summary>
        public bool ShowActivityIndicator 
        {
            get
            {
                return activityView.IsVisible;
            }

            set
            {
                activityView.IsVisible = value;
                // The indicator text is reset on every set, whether showing or hiding.
                activityView.Text = "";
                loginButton.IsEnabled = !value;
            }
        }

        public LoginForm()
        {
            // The navigation bar is hidden before InitializeComponent builds the page.
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            activityView = new MBActivityIndicatorView();


            emailEntry = new MBEntry
            {
                TextColor = AppDevice.OnPlatform(Color.Black, Color.Black, Color.Black),
                BackgroundResource = ImageSources.InputfieldBackground,
                Placeholder = LocalizationManager.GetString("LoginEmail"),
                Keyboard = Keyboard.Email,
                WidthRequest = UIConstants.LoginControlWidth
            };
            // Leaving the email field starts a login type lookup; GetLoginType itself ignores
            // blank text and lookups already in progress.
            emailEntry.Unfocused += (s, e) => 
            {
                GetLoginType(emailEntry.Text);
            };

            passwordEntry = new MBEntry
            {
                TextColor = AppDevice.OnPlatform(Color.Black, Color.Black, Color.Black),
                BackgroundResource = ImageSources.InputfieldBackground,
                Placeholder = LocalizationManager.GetString("LoginPassword"),
                IsPassword = true,
                WidthRequest = UIConstants.LoginControlWidth
            };

            loginButton = new MBButton2
            {
                Text = LocalizationManager.GetString("LoginLogin"),
                TextColor = AppDevice.OnPlatform(Color.White, Color.White, Color.White),
                BackgroundColor = Color.Transparent,
                WidthRequest = UIConstants.LoginControlWidth,
                BackgroundResource = ImageSources.LoginButton,
                IsVisible = true
            };
            loginButton.Clicked += (sender, e) =>
            {
                if (MileageBookApprovalApp.App.AppStorage.LastLoggedInUserID != 0)
                {
                    User user = User.GetUser(MileageBookApprovalApp.App.AppStorage.LastLoggedInUserID);
                    if (user != null)
                    {
                        // A null entry text makes the right side null, so the comparison is false
                        // and the click falls through to BeginLogin.
                        if (user.IsADAccount && user.EmailAddress.ToLower() == emailEntry.Text?.ToLower())
                        {
                            GetLoginType(emailEntry.Text);
                            return;
                        }
                    }
                }
                BeginLogin();
            };

            loginBox = new StackLayout
            {
                BackgroundColor = UIConstants.LoginBoxBackgroundColor,
                WidthRequest = UIConstants.LoginBoxWidth,
                Spacing = 10,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 10),
                Children =
                {
                    emailEntry,
                    passwordEntry,
                    loginButton
                }
            };

            // A 3x3 grid with equal star rows and auto/star/auto columns, so the middle cell sits
            // centred on the page.
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                }
            };

            // Add(view, left, right, top, bottom) places loginBox in column 1 and row 1, the
            // centre cell.
            grid.Children.Add(loginBox, 1, 2, 1, 2);

            var backgroundImageView = new Image
            {
                Source = ImageSources.BackgroundLogin,
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                WidthRequest = DisplaySize.Width,
                HeightRequest = DisplaySize.Height
            };

            var rootLayout = new MBRelativeLayout();
            // The background image and the grid both fill the parent from its origin, so the grid
            // draws over the image.
            rootLayout.Children.Add(backgroundImageView, Constraint.Constant(0), Constraint.Constant(0), 
                Constraint.RelativeToParent(parent => { return parent.Width; }),
                Constraint.RelativeToParent(parent => { return parent.Height; })
                );
            rootLayout.Children.Add(grid, Constraint.Constant(0), Constraint.Constant(0), 
                Constraint.RelativeToParent(p => { return p.Width; }),
                Constraint.RelativeToParent(p => { return p.Height; })
                );
            // The activity view is positioned by its own XValue and YValue functions of the
            // parent, with no size constraints.
            rootLayout.Children.Add(activityView, xConstraint: Constraint.RelativeToParent(p => activityView.XValue(p)), yConstraint: Constraint.RelativeToParent(p => activityView.YValue(p)));

            Content = rootLayout;

            // The database is created, when needed, at construction, before OnAppearing or a login
            // looks up any User.
            if (ApprovalDataContext.DatabaseCreateOrUpdateNeeded())
            {
                ApprovalDataContext.CreateDatabase();
            }
        }

        /// <summary>
        /// Stops early for blank email, a lookup already running, or no network (after an alert);
        /// otherwise it sets the guard, shows the indicator and asks the server, whose answer
        /// arrives through LoginTypeFound or Failed.
        /// </summary>
        void GetLoginType(string email)
        {
            if (String.IsNullOrWhiteSpace(email))
                return;
            if (isGettingLoginType)
                return;

            if (!NetworkManager.IsNetworkAvailable())
            {
                DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"), 
                                LocalizationManager.GetString("ConnectionNoNetworkMessage"), 
                                LocalizationManager.GetString("ErrorButton"));
                return;
            }

            isGettingLoginType = true;

            ShowActivityIndicator = true;

            // A fresh ConnectionManager is made for each lookup, and its handlers are attached
            // before LoginType is called so that no event raised by the call is missed.
            ConnectionManager cm = new ConnectionManager();
            cm.LoginTypeFound += Cm_LoginTypeFound;
            cm.Failed += Connection_Failed;
            cm.LoginType(email);
        }

        const string graphResourceUri = "https://graph.windows.net";
        /// <summary>
        /// Holds the most recent authentication result from the AD flow.
        /// </summary>
        AuthenticationResult authResult = null;

        /// <summary>
        /// Clears the guard, then on the main thread hides the indicator. For an AD user it
        /// authenticates with the current email as the hint and proceeds to BeginLogin only when
        /// both the displayable id and the access token are non-blank. A non-AD result does nothing
        /// more, leaving the user to type a password.
        /// </summary>
        private void Cm_LoginTypeFound(object sender, LoginTypeFoundEventArgs e)
        {
            isGettingLoginType = false;

            Device.BeginInvokeOnMainThread(async () =>
            {
                ShowActivityIndicator = false;

                if (e.IsADUser)
                {
                    try
                    {
                        authResult = await DependencyService.Get<IAuthenticator>().Authenticate(authority, graphResourceUri, clientId, returnUri, emailEntry.Text);
                        
                        string email = authResult.UserInfo.DisplayableId; ;

                        if (!String.IsNullOrWhiteSpace(email) && !String.IsNullOrWhiteSpace(authResult.AccessToken))
                        {
                            emailEntry.Text = email;
                            BeginLogin();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from authentication returns focus to the email entry
                        // without an alert.
                        emailEntry.Focus();
                    }
                }
            });
        }

        void ClearNavigationStack()
        {
        }

        /// <summary>
        /// With a current user id, both fields are filled from the stored user and login starts at
        /// once. With only a last logged-in id, the email is prefilled and focused and biometric
        /// login is tried. With neither, only biometric login is tried.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            ClearNavigationStack();

            if (MileageBookApprovalApp.App.AppStorage.CurrentUserID != 0)
            {
                User user = User.GetUser(MileageBookApprovalApp.App.AppStorage.CurrentUserID);
                if (user != null)
                {
                    emailEntry.Text = user.EmailAddress;
                    passwordEntry.Text = user.Password;

                    BeginLogin();
                }
            }
            else if (MileageBookApprovalApp.App.AppStorage.LastLoggedInUserID != 0)
            {
                User user = User.GetUser(MileageBookApprovalApp.App.AppStorage.LastLoggedInUserID);
                if (user != null)
                {
                    emailEntry.Text = user.EmailAddress;
                    emailEntry.Focus();
                }

                TryTouchIDLogin();

                loginButton.IsVisible = true;
            }
            else
            {
                TryTouchIDLogin();
                loginButton.IsVisible = true;
            }
        }

        /// <summary>
        /// Runs only when fingerprint or face login is allowed and a fingerprint user exists; that
        /// user is recorded as last logged in and saved with Update before the email is filled and
        /// LoginWithTouchID is called.
        /// </summary>
        void TryTouchIDLogin()
        {
            if (Settings.AllowFingerprintLogin ||
                Settings.AllowFaceRecognitionLogin)
            {
                User fingerprintUser = User.GetFingerprintUser();

                if (fingerprintUser != null)
                {
                    MileageBookApprovalApp.App.AppStorage.LastLoggedInUserID = fingerprintUser.ID;
                    MileageBookApprovalApp.App.AppStorage.Update();

                    emailEntry.Text = fingerprintUser.EmailAddress;

                    LoginWithTouchID();
                }
            }
        }

        void LoginWithTouchID()
        {
        }

        /// <summary>
        /// Hiding the indicator here also re-enables the login button for when the page shows
        /// again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (ShowActivityIndicator)
            {
                ShowActivityIndicator = false;
            }
        }

        /// <summary>
        /// Tries, in order, the app's logged-in user, the current user id, the email with a
        /// password, and finally the email alone. A non-empty password argument wins over the
        /// password entry, so GetUser("") uses the entry text.
        /// </summary>
        User GetUser(string password = "")
        {
            User user = null;

            // get the user by the logged in user
            if(MileageBookApprovalApp.App.AppStorage.LoggedInUser != null)
                user = MileageBookApprovalApp.App.AppStorage.LoggedInUser;

            // get the user by the current user id
            if (user == null && MileageBookApprovalApp.App.AppStorage.CurrentUserID != 0)
                user = User.GetUser(MileageBookApprovalApp.App.AppStorage.CurrentUserID);

            // get the user by the entry email and password
            if (user == null)
                user = User.GetUser(emailEntry.Text, (String.IsNullOrEmpty(password)) ? passwordEntry.Text : password);

            // get the user by the email, 
            if (user == null)
            {
                user = User.GetUser(emailEntry.Text);
                if (user != null)
                {
                    // A user found by email alone is discarded when it has a stored password, so
                    // only password-less users match without a password.
                    if (!String.IsNullOrWhiteSpace(user.Password))
                        user = null;
                }
            }

            return user;
        }

        /// <summary>
        /// Offline with no stored user, it shows an alert and stops. Otherwise it logs in with the
        /// stored user or a new User built from the email entry and the password, calling Login
        /// when online and AutoLogin with the stored user when offline.
        /// </summary>
        void BeginLogin(string password = "")
        {
            bool isNetworkAvailable = NetworkManager.IsNetworkAvailable();

            User user = GetUser(password);

            if (user == null && !isNetworkAvailable)
            {
                loginButton.IsVisible = true;
                DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"),
                                LocalizationManager.GetString("ConnectionNoNetworkMessage"),
                                LocalizationManager.GetString("ErrorButton"));
                return;
            }

            userAttemptingToLogin = user;

            if (userAttemptingToLogin == null)
            {
                userAttemptingToLogin = new User();
                userAttemptingToLogin.EmailAddress = emailEntry.Text;
                userAttemptingToLogin.Password = (String.IsNullOrEmpty(password)) ? passwordEntry.Text : password;
            }

            ShowActivityIndicator = true;

            ConnectionManager cm = new ConnectionManager();
            cm.Success += Connection_Success;
            cm.Failed += Connection_Failed;

            // The network state is read once at the start, so this branch follows that earlier
            // reading rather than the current one.
            if (isNetworkAvailable)
            {
                cm.Login(userAttemptingToLogin);
            }
            else
            {
                if (user == null)
                    throw new UnauthorizedAccessException("Cannot AutoLogin an unknown user");
                else
                    cm.AutoLogin(user);
            }
        }

        /// <summary>
        /// Shared by the login type lookup and the login. It clears the lookup guard and, on the
        /// main thread, hides the indicator and shows a generic failure alert.
        /// </summary>
        void Connection_Failed(object sender, FailedEventArgs e)
        {
            isGettingLoginType = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                ShowActivityIndicator = false;

                DisplayAlert(LocalizationManager.GetString("ConnectionFailedCaption"),
                                LocalizationManager.GetString("ConnectionFailedMessage"),
                                LocalizationManager.GetString("ErrorButton"));
            });
        }

        /// <summary>
        /// On a successful result it registers for notifications and opens the reports page. For
        /// "user does not exist" or "not an approver" it offers a store button, where true means
        /// the store button was chosen. Any other error code is turned into a message by
        /// FromResultErrorCode.
        /// </summary>
        async void OnConnectionSucceeded(ConnectionManager cm)
        {
            if (cm.ResultXml.Result.Success)
            {
                NotificationManager.RegisterForNotifications();

                // We're made it to logged in. Lets navigate to the Reports List page

                NavigateToReportsPage();

                // NavigateToReportsPage is async void and not awaited, so the indicator is hidden
                // as soon as the push has started.
                ShowActivityIndicator = false;
            }
            else
            {
                ShowActivityIndicator = false;
                if (cm.ResultXml.Result.ErrorCode == ResultErrorCode.LoginUserDoesNotExists || cm.ResultXml.Result.ErrorCode == ResultErrorCode.LoginUserIsNotAnApprover)
                {
                    string msg = LocalizationManager.GetString("LoginMsgNotAnUser");
                    if (cm.ResultXml.Result.ErrorCode == ResultErrorCode.LoginUserIsNotAnApprover)
                    {
                        msg = LocalizationManager.GetString("LoginMsgNotAnApprover");
                    }
                    bool result = await DisplayAlert(LocalizationManager.GetString("AppTitle"), msg, LocalizationManager.GetString("AppStore"), LocalizationManager.GetString("ButtonCancel"));
                    if (result)
                    {
                        AppStoreManager.OpenMileageBookApp();
                    }
                }
                else
                {
                    await DisplayAlert(LocalizationManager.GetString("ErrorCaption"),
                                ConnectionManager.FromResultErrorCode(cm.ResultXml.Result.ErrorCode),
                                LocalizationManager.GetString("ErrorButton"));
                }
            }
        }

        /// <summary>
        /// ReportsForm is wrapped in a NavigationPage with white bar text and pushed modally over
        /// this page.
        /// </summary>
        async void NavigateToReportsPage()
        {
            NavigationPage reports = new NavigationPage(new ReportsForm());
            reports.BarTextColor = Color.White;
            await Navigation.PushModalAsync(reports);
        }

        /// <summary>
        /// The sender is passed on as a ConnectionManager, so OnConnectionSucceeded reads that
        /// instance's ResultXml on the main thread.
        /// </summary>
        void Connection_Success(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                OnConnectionSucceeded(sender as ConnectionManager);
            });
        }
    }
}

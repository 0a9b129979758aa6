using MileageBook.Approval.Forms;
using MileageBook.Approval.Forms.Data;
using MileageBook.Approval.Forms.Utilities;
using Xamarin.Forms;

namespace MileageBookApprovalApp
{
    /// <summary>
    /// The Xamarin.Forms application: it starts on the login page and holds what the pages share.
    /// </summary>
    public class App : Application
    {
        static ApprovalDataContext dataContext;
        static AppStorage appStorage;
        static Settings settings;

        /// <summary>
        /// The navigation of the reports list, set each time that page appears.
        /// </summary>
        public static INavigation Navigation { get; set; }

        /// <summary>
        /// Set by a push message; the reports list then synchronizes when it appears.
        /// </summary>
        public static bool NotificationReceived { get; set; }

        public static ApprovalDataContext DataContext
        {
            get
            {
                if (dataContext == null)
                {
                    dataContext = new ApprovalDataContext(ApprovalDataContext.DBConnectionString);
                }
                return dataContext;
            }
        }

        /// <summary>
        /// The stored row, read once and then kept, so a change followed by Update is saved.
        /// </summary>
        public static AppStorage AppStorage
        {
            get
            {
                if (appStorage == null)
                {
                    appStorage = AppStorage.GetAppStorage();
                }
                return appStorage;
            }
        }

        /// <summary>
        /// The current user's settings, created for a user who has none yet; kept until another
        /// user becomes current.
        /// </summary>
        public static Settings Settings
        {
            get
            {
                if (settings == null || settings.UserID != AppStorage.CurrentUserID)
                {
                    settings = Settings.GetSettings(AppStorage.CurrentUserID);
                    if (settings == null)
                    {
                        settings = new Settings { UserID = AppStorage.CurrentUserID };
                        settings.Insert();
                    }
                }
                return settings;
            }
        }

        public App()
        {
            MainPage = new LoginForm();
        }

        /// <summary>
        /// The user stays stored (for the next login and login without network); only the
        /// session ends.
        /// </summary>
        public static void Logout()
        {
            AppStorage.CurrentUserID = 0;
            AppStorage.LoggedInUser = null;
            AppStorage.Update();
        }

        /// <summary>
        /// Shows a push message in the app; may be called from the push service's thread.
        /// </summary>
        public static void ShowNotificationAlert(string text)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Current.MainPage.DisplayAlert(LocalizationManager.GetString("AppTitle"), text, LocalizationManager.GetString("ErrorButton"));
            });
        }
    }
}

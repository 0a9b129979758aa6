using SQLite;
using MileageBookApprovalApp;

namespace MileageBook.Approval.Forms.Data
{
    /// <summary>
    /// The app's single stored row: who is logged in now and who was last.
    /// </summary>
    public class AppStorage : BaseEntity
    {
        static int currentVersion = 1;

        public static int CurrentVersion
        {
            get { return AppStorage.currentVersion; }
        }

        public AppStorage()
        {
            this.Version = currentVersion;
        }

        /// <summary>
        /// The stored row, created on first use. Throws while the table is missing, which
        /// DatabaseCreateOrUpdateNeeded takes as "create the database".
        /// </summary>
        public static AppStorage GetAppStorage()
        {
            var rows = ApprovalDataContext.ExecuteAppStorageSelectStatement(App.DataContext.AppStorage);
            if (rows.Count > 0)
            {
                return rows[0];
            }
            var appStorage = new AppStorage();
            appStorage.Insert();
            return appStorage;
        }

        int currentUserID;
        public int CurrentUserID
        {
            get
            {
                return this.currentUserID;
            }
            set
            {
                if (this.currentUserID != value)
                {
                    this.NotifyPropertyChanging("CurrentUserID");
                    this.currentUserID = value;
                    this.NotifyPropertyChanged("CurrentUserID");
                }
            }
        }

        int lastLoggedInUserID;
        public int LastLoggedInUserID
        {
            get
            {
                return this.lastLoggedInUserID;
            }
            set
            {
                if (this.lastLoggedInUserID != value)
                {
                    this.NotifyPropertyChanging("LastLoggedInUserID");
                    this.lastLoggedInUserID = value;
                    this.NotifyPropertyChanged("LastLoggedInUserID");
                }
            }
        }

        /// <summary>
        /// The user of this session; not stored, set by the connection manager at login.
        /// </summary>
        [Ignore]
        public User LoggedInUser { get; set; }
    }
}

/*
 * Looks up approvers stored on this device by ID, by e-mail address and password, by e-mail
 * address alone, or through the settings that turn fingerprint login on. E-mail addresses are
 * compared ignoring case, the password must match exactly, and every lookup returns the first
 * match or null through First. Each property setter raises change notifications only when the
 * value actually changes.
 */
using MileageBookApprovalApp;

namespace MileageBook.Approval.Forms.Data
{
    /// <summary>
    /// An approver who has logged in on this device.
    /// </summary>
    public class User : BaseEntity
    {
        static int currentVersion = 1;

        public User()
        {
            this.Version = currentVersion;
        }

        public static User GetUser(int userID)
        {
            // Matches on the stored ID; if no user has that ID, the result is null.
            return First(ApprovalDataContext.ExecuteUserSelectStatement(App.DataContext.Users.Where(user => user.ID == userID)));
        }

        public static User GetUser(string emailAddress, string password)
        {
            string email = (emailAddress ?? "").ToLower();
            // The password is compared exactly as stored, with no case folding.
            return First(ApprovalDataContext.ExecuteUserSelectStatement(App.DataContext.Users.Where(user => user.EmailAddress.ToLower() == email && user.Password == password)));
        }

        public static User GetUser(string emailAddress)
        {
            string email = (emailAddress ?? "").ToLower();
            // Uses the same case-insensitive match but ignores the password; if two stored users
            // share the address, the first row returned wins.
            return First(ApprovalDataContext.ExecuteUserSelectStatement(App.DataContext.Users.Where(user => user.EmailAddress.ToLower() == email)));
        }

        /// <summary>
        /// The user whose settings turn fingerprint login on, or null.
        /// </summary>
        public static User GetFingerprintUser()
        {
            // Searches the settings rows of all users, not only the current one. If several have
            // fingerprint login set to Yes, the user of the first row is returned, and a row whose
            // user can't be found gives null.
            var settings = ApprovalDataContext.ExecuteSettingsSelectStatement(App.DataContext.Settings.Where(s => s.UseFingerprintLogin == Settings.FingerprintLoginType.Yes));
            return settings.Count > 0 ? GetUser(settings[0].UserID) : null;
        }

        static User First(System.Collections.Generic.List<User> users)
        {
            // Gives the first element, or null for an empty list; the list itself must not be
            // null.
            return users.Count > 0 ? users[0] : null;
        }

        string emailAddress;
        public string EmailAddress
        {
            get
            {
                return this.emailAddress;
            }
            set
            {
                if (this.emailAddress != value)
                {
                    this.NotifyPropertyChanging("EmailAddress");
                    this.emailAddress = value;
                    this.NotifyPropertyChanged("EmailAddress");
                }
            }
        }

        string password;
        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                if (this.password != value)
                {
                    this.NotifyPropertyChanging("Password");
                    this.password = value;
                    this.NotifyPropertyChanged("Password");
                }
            }
        }

        bool isADAccount;
        public bool IsADAccount
        {
            get
            {
                return this.isADAccount;
            }
            set
            {
                if (this.isADAccount != value)
                {
                    this.NotifyPropertyChanging("IsADAccount");
                    this.isADAccount = value;
                    this.NotifyPropertyChanged("IsADAccount");
                }
            }
        }

        /// <summary>
        /// The time of the last sync, held as raw DateTime ticks; this class offers no DateTime
        /// property for it.
        /// </summary>
        long lastSyncDateTimeTicks;
        public long LastSyncDateTimeTicks
        {
            get
            {
                return this.lastSyncDateTimeTicks;
            }
            set
            {
                if (this.lastSyncDateTimeTicks != value)
                {
                    this.NotifyPropertyChanging("LastSyncDateTimeTicks");
                    this.lastSyncDateTimeTicks = value;
                    this.NotifyPropertyChanged("LastSyncDateTimeTicks");
                }
            }
        }
    }
}

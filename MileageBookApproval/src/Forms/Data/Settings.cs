/*
 * Stores one user's app settings as a SQLite row with property-change notification. It converts
 * server XML settings and enums into this entity and offers display helpers for the ID field label
 * and distance unit. Static properties decide whether to offer or allow fingerprint or
 * face-recognition login, using device support, the saved choice, a stored fingerprint user and
 * the logged-in account. GetSettings loads the row for a given user id.
 */
using System;
using System.ComponentModel;
using SQLite;
using TalteLor.Approval.Xml;
using MileageBookApprovalApp;
using MileageBook.Approval.Forms.Utilities;

namespace MileageBook.Approval.Forms.Data
{
	public class Settings : BaseUserEntity
	{
		/// <summary>
		/// Stamped into every new instance by the constructor through the Version property.
		/// </summary>
		static int currentVersion = 3;

		public static int CurrentVersion
		{
			get { return Settings.currentVersion; }
		}

		public enum DistanceUnit
		{
			KM = 0,
			Miles = 1,
		}

		public enum IDFieldLabelType
		{
			ID = 0,
            Project = 1,
            Case = 2,
		}

		public enum FingerprintLoginType
		{
			NotSet = 0,
			No = 1,
			Yes = 2
		}

		public Settings()
		{
			this.Version = Settings.currentVersion;
		}

		public DistanceUnit FromXml(TalteLor.Approval.Xml.DistanceUnit xml)
		{
			// Converts by numeric value, so both enums must keep the same numbers; XML value 1
			// becomes Miles.
			return (DistanceUnit)((int)xml);
		}

		public IDFieldLabelType FromXml(TalteLor.Approval.Xml.IDFieldLableType xml)
		{
			return (IDFieldLabelType)((int)xml);
		}

        /// <summary>
        /// Applies server values to this instance. UserID comes from the current app user, not from
        /// the XML. UseFingerprintLogin is not in the XML, so the local choice survives the copy.
        /// </summary>
        public void FromXml(TalteLor.Approval.Xml.Settings xmlSettings)
        {
            this.UserID = MileageBookApprovalApp.App.AppStorage.CurrentUserID;
            this.UseTime = xmlSettings.UseTime;
            this.UseOdometer = xmlSettings.UseOdometer;
            this.UseTripType = xmlSettings.UseTripTypes;
            this.UseDecimals = xmlSettings.UseDecimals;
            this.UseIDField = xmlSettings.UseIDField;
            this.IDFieldLabel = FromXml(xmlSettings.IDFieldType);
            this.Unit = this.FromXml(xmlSettings.Unit);
            this.UseDistanceDeduction = xmlSettings.UseDistanceDeduction;
            this.AllowSingleTripRejection = xmlSettings.AllowSingleTripRejection;
        }

        private bool allowSingleTripRejection = false;
		/// <summary>
		/// DefaultValue is only metadata; the field initializer is what sets the starting value.
		/// </summary>
		[DefaultValue(false)]
		public bool AllowSingleTripRejection
		{
			get { return this.allowSingleTripRejection; }
			set
			{
				// Assigning the current value raises no events; otherwise the changing notice
				// fires before the write and the changed notice after it.
				if (this.allowSingleTripRejection != value)
				{
					this.NotifyPropertyChanging("AllowSingleTripRejection");
					this.allowSingleTripRejection = value;
					this.NotifyPropertyChanged("AllowSingleTripRejection");
				}
			}
		}

        private FingerprintLoginType useFingerprintLogin = FingerprintLoginType.NotSet;
		[DefaultValue(FingerprintLoginType.NotSet)]
		public FingerprintLoginType UseFingerprintLogin
		{
			get { return this.useFingerprintLogin; }
			set
			{
				if (this.useFingerprintLogin != value)
				{
					this.NotifyPropertyChanging("UseFingerprintLogin");
					this.useFingerprintLogin = value;
					this.NotifyPropertyChanged("UseFingerprintLogin");
				}
			}
		}

        private bool useTime = false;
		public bool UseTime
		{
			get { return this.useTime; }
			set
			{
				if (this.useTime != value)
				{
					this.NotifyPropertyChanging("UseTime");
					this.useTime = value;
					this.NotifyPropertyChanged("UseTime");
				}
			}
		}

        private bool useOdometer = false;
		public bool UseOdometer
		{
			get { return this.useOdometer; }
			set
			{
				if (this.useOdometer != value)
				{
					this.NotifyPropertyChanging("UseOdometer");
					this.useOdometer = value;
					this.NotifyPropertyChanged("UseOdometer");
				}
			}
		}

        private bool useTripType = false;
		public bool UseTripType
		{
			get { return this.useTripType; }
			set
			{
				if (this.useTripType != value)
				{
					this.NotifyPropertyChanging("UseTripType");
					this.useTripType = value;
					this.NotifyPropertyChanged("UseTripType");
				}
			}
		}

        private bool useDecimals = false;
		public bool UseDecimals
		{
			get { return this.useDecimals; }
			set
			{
				if (this.useDecimals != value)
				{
					this.NotifyPropertyChanging("UseDecimals");
					this.useDecimals = value;
					this.NotifyPropertyChanged("UseDecimals");
				}
			}
		}

        private bool useIDField = false;
		public bool UseIDField
		{
			get { return this.useIDField; }
			set
			{
				if (this.useIDField != value)
				{
					this.NotifyPropertyChanging("UseIDField");
					this.useIDField = value;
					this.NotifyPropertyChanged("UseIDField");
				}
			}
		}

        private bool useDistanceDeduction = false;

        [DefaultValue(false)]
        public bool UseDistanceDeduction
        {
            get { return this.useDistanceDeduction; }
            set
            {
                if (this.useDistanceDeduction != value)
                {
                    this.NotifyPropertyChanging("UseDistanceDeduction");
                    this.useDistanceDeduction = value;
                    this.NotifyPropertyChanged("UseDistanceDeduction");
                }
            }
        }

        private DistanceUnit unit = DistanceUnit.KM;
        public DistanceUnit Unit
		{
			get { return this.unit; }
			set
			{
				if (this.unit != value)
				{
					this.NotifyPropertyChanging("Unit");
					this.unit = value;
					this.NotifyPropertyChanged("Unit");
				}
			}
		}

        private IDFieldLabelType idFieldLabel = IDFieldLabelType.ID;
        public IDFieldLabelType IDFieldLabel
		{
			get { return this.idFieldLabel; }
			set
			{
				if (this.idFieldLabel != value)
				{
					this.NotifyPropertyChanging("IDFieldLabel");
					this.idFieldLabel = value;
					this.NotifyPropertyChanged("IDFieldLabel");
				}
			}
		}

		/// <summary>
		/// Ignore keeps this computed property out of the table's columns.
		/// </summary>
		[Ignore]
		public string IDFieldLocalizedLabelString
		{
			get
			{
                // Any value outside the three named ones, which is possible after an integer cast
                // from XML, yields an empty string.
                if (this.IDFieldLabel == IDFieldLabelType.Case)
                {
                    return LocalizationManager.GetLabelString("IDFieldLabelCase");
                }
                else if (this.IDFieldLabel == IDFieldLabelType.ID)
				{
					return LocalizationManager.GetLabelString("IDFieldLabelID");
				}
				else if (this.IDFieldLabel == IDFieldLabelType.Project)
				{
					return LocalizationManager.GetLabelString("IDFieldLabelProject");
				}
				else
				{
					return "";
				}

			}
		}

		[Ignore]
		public static bool AskToUseFaceRecognitionLogin
		{
			get
			{
				// has not asked for face data yet
				// not a special account
                return DeviceInfo.SupportsFaceRecognition() &&
                        App.Settings.UseFingerprintLogin == FingerprintLoginType.NotSet &&
                        User.GetFingerprintUser() == null &&
                        !App.AppStorage.LoggedInUser.EmailAddress.ToLower().Contains("appstoreapprovalreview") &&
                        !App.AppStorage.LoggedInUser.IsADAccount;
			}
		}

		[Ignore]
		public static bool AllowFaceRecognitionLogin
		{
			get
			{
				if (!DeviceInfo.SupportsFaceRecognition())
				{
					return false;
				}

				// Offered only when a fingerprint user is stored and nobody is logged in yet,
				// meaning at the login screen.
				return User.GetFingerprintUser() != null && App.AppStorage.LoggedInUser == null;
			}
		}

		[Ignore]
		public static bool AskToUseFingerprintLogin
		{
			get
			{
				// supports fingerprint, has not asked for fingerprint and login
				// has not asked for fingerprint data yet
				// not a special account
				return DeviceInfo.SupportsFingerprint() &&
					   App.Settings.UseFingerprintLogin == FingerprintLoginType.NotSet &&
						User.GetFingerprintUser() == null &&
						!App.AppStorage.LoggedInUser.EmailAddress.ToLower().Contains("appstoreapprovalreview") &&
						!App.AppStorage.LoggedInUser.IsADAccount;
			}
		}

		[Ignore]
		public static bool AllowFingerprintLogin
		{
			get
			{
				if (!DeviceInfo.SupportsFingerprint())
				{
					return false;
				}

				return User.GetFingerprintUser() != null && App.AppStorage.LoggedInUser == null;
			}
		}

		[Ignore]
		public string UnitString
		{
			get
			{
				// Every non-KM unit shows miles; the leading space lets the text be appended
				// straight after a number, e.g. "12.5 km".
				if (this.Unit != Settings.DistanceUnit.KM)
				{
					return " miles";
				}

				return " km";
			}
		}

		public static Settings GetSettings(long userID)
		{
			// Queries the table on the shared connection and does not close it afterwards, unlike
			// the Execute helpers.
			var settingsList = MileageBookApprovalApp.App.DataContext.Settings.Where(settings => settings.UserID == userID);
			// Count and First each run a separate query; when no row exists for the user, null is
			// returned.
			if (settingsList.Count() > 0)
			{
				return settingsList.First();
			}

			return null;
		}
	}
}

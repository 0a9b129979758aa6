/*
 * Stores the trips of downloaded reports for the current user and turns them into the texts and
 * flags that the report pages bind to. CreateOrUpdateFromXml copies a server trip into the row
 * found by UniqueID or into a new one, and GetAllTrips reads a report's trips back in start order.
 * Each stored property raises changing and changed notifications only when its value actually
 * differs. The bound texts read App.Settings and the reject history on every access, and the Force
 * methods announce changes that those properties cannot signal themselves.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Xamarin.Forms;
using MileageBook.Approval.Forms.Utilities;
using MileageBookApprovalApp;

namespace MileageBook.Approval.Forms.Data
{
    /// <summary>
    /// A trip of a stored report, matched to its report by the server's ReportID and to its route
    /// by UniqueID.
    /// </summary>
    public class Trip : BaseUserEntity
    {
        /// <summary>
        /// Written into each new trip by the constructor.
        /// </summary>
        static int currentVersion = 1;

        public Trip()
        {
            this.Version = currentVersion;
        }

        #region crud functions

        /// <summary>
        /// Matches the stored ReportID to the report's ReportID within the current user, sorted by
        /// start ticks ascending so the earliest trip comes first.
        /// </summary>
        public static List<Trip> GetAllTrips(TripReport report)
        {
            return ApprovalDataContext.ExecuteTripSelectStatement(App.DataContext.Trips.Where(trip => trip.UserID == App.AppStorage.CurrentUserID && trip.ReportID == report.ReportID).OrderBy(trip => trip.StartDateTimeTicks));
        }

        /// <summary>
        /// Trips are matched by UniqueID within the current user, so a report sent again updates
        /// its trips instead of adding them twice.
        /// </summary>
        public static void CreateOrUpdateFromXml(TalteLor.Approval.Xml.TripReport xmlReport, TalteLor.Approval.Xml.Trip xml)
        {
            // Only UniqueID is used to find the row, so a trip the server sends under another
            // report is moved there by the ReportID set below rather than copied.
            var trips = ApprovalDataContext.ExecuteTripSelectStatement(App.DataContext.Trips.Where(trip => trip.UserID == App.AppStorage.CurrentUserID && trip.UniqueID == xml.UniqueID));
            // A new trip gets the current user here; every other field is set below.
            Trip tripEntity = trips.Count > 0 ? trips[0] : new Trip { UserID = App.AppStorage.CurrentUserID };
            // The report's ID from the xml becomes ReportID, the key that GetAllTrips and the
            // reject history lookups match on.
            tripEntity.ReportID = xmlReport.ID;
            tripEntity.TripID = xml.TripID;
            tripEntity.UniqueID = xml.UniqueID;
            tripEntity.TripName = xml.TripName;
            tripEntity.Notes = xml.Notes;
            tripEntity.OdometerStart = xml.OdometerStart;
            tripEntity.OdometerStop = xml.OdometerStop;
            tripEntity.DistanceTotal = xml.DistanceTotal;
            tripEntity.DistanceText = xml.DistanceText;
            // The server's trip type name and formatted addresses are stored as ready-to-show
            // text.
            tripEntity.TripTypeText = xml.TripTypeName;
            tripEntity.TripIDField = xml.TripIDField;
            tripEntity.FromAddress = xml.FromAddressFormatted;
            tripEntity.ToAddress = xml.ToAddressFormatted;
            // Times are kept as raw DateTime ticks; the string properties below turn them back
            // into dates and times.
            tripEntity.StartDateTimeTicks = xml.StartDateTimeTicks;
            tripEntity.StopDateTimeTicks = xml.StopDateTimeTicks;
            tripEntity.CreatedBy = xml.CreatedBy;
            // ID 0 marks a trip that is not stored yet.
            if (tripEntity.ID != 0)
            {
                tripEntity.Update();
            }
            else
            {
                tripEntity.Insert();
            }
        }

        #endregion

        #region properties

        long reportID;
        public long ReportID
        {
            get
            {
                return this.reportID;
            }
            set
            {
                if (this.reportID != value)
                {
                    this.NotifyPropertyChanging("ReportID");
                    this.reportID = value;
                    this.NotifyPropertyChanged("ReportID");
                }
            }
        }

        /// <summary>
        /// The server's trip number, sent with trip rejections and used with ReportID as the reject
        /// history key.
        /// </summary>
        int tripID;
        public int TripID
        {
            get
            {
                return this.tripID;
            }
            set
            {
                if (this.tripID != value)
                {
                    this.NotifyPropertyChanging("TripID");
                    this.tripID = value;
                    this.NotifyPropertyChanged("TripID");
                }
            }
        }

        /// <summary>
        /// The identity used to match a trip across downloads and to request its route from the
        /// server.
        /// </summary>
        Guid uniqueID;
        public Guid UniqueID
        {
            get
            {
                return this.uniqueID;
            }
            set
            {
                if (this.uniqueID != value)
                {
                    this.NotifyPropertyChanging("UniqueID");
                    this.uniqueID = value;
                    this.NotifyPropertyChanged("UniqueID");
                }
            }
        }

        string tripName;
        public string TripName
        {
            get
            {
                return this.tripName;
            }
            set
            {
                if (this.tripName != value)
                {
                    this.NotifyPropertyChanging("TripName");
                    this.tripName = value;
                    this.NotifyPropertyChanged("TripName");
                }
            }
        }

        string notes;
        public string Notes
        {
            get
            {
                return this.notes;
            }
            set
            {
                if (this.notes != value)
                {
                    this.NotifyPropertyChanging("Notes");
                    this.notes = value;
                    this.NotifyPropertyChanged("Notes");
                }
            }
        }

        /// <summary>
        /// Odometer readings are shown rounded to whole units by OdometerStartAndStopString.
        /// </summary>
        double odometerStart;
        public double OdometerStart
        {
            get
            {
                return this.odometerStart;
            }
            set
            {
                if (this.odometerStart != value)
                {
                    this.NotifyPropertyChanging("OdometerStart");
                    this.odometerStart = value;
                    this.NotifyPropertyChanged("OdometerStart");
                }
            }
        }

        double odometerStop;
        public double OdometerStop
        {
            get
            {
                return this.odometerStop;
            }
            set
            {
                if (this.odometerStop != value)
                {
                    this.NotifyPropertyChanging("OdometerStop");
                    this.odometerStop = value;
                    this.NotifyPropertyChanged("OdometerStop");
                }
            }
        }

        double distanceTotal;
        public double DistanceTotal
        {
            get
            {
                return this.distanceTotal;
            }
            set
            {
                if (this.distanceTotal != value)
                {
                    this.NotifyPropertyChanging("DistanceTotal");
                    this.distanceTotal = value;
                    this.NotifyPropertyChanged("DistanceTotal");
                }
            }
        }

        /// <summary>
        /// The server's own wording of the distance calculation.
        /// </summary>
        string distanceText;
        /// <summary>
        /// Shown to the user through DistanceCalculatedText.
        /// </summary>
        public string DistanceText
        {
            get
            {
                return this.distanceText;
            }
            set
            {
                if (this.distanceText != value)
                {
                    this.NotifyPropertyChanging("DistanceText");
                    this.distanceText = value;
                    this.NotifyPropertyChanged("DistanceText");
                }
            }
        }

        string tripTypeText;
        public string TripTypeText
        {
            get
            {
                return this.tripTypeText;
            }
            set
            {
                if (this.tripTypeText != value)
                {
                    this.NotifyPropertyChanging("TripTypeText");
                    this.tripTypeText = value;
                    this.NotifyPropertyChanged("TripTypeText");
                }
            }
        }

        string tripIDField;
        public string TripIDField
        {
            get
            {
                return this.tripIDField;
            }
            set
            {
                if (this.tripIDField != value)
                {
                    this.NotifyPropertyChanging("TripIDField");
                    this.tripIDField = value;
                    this.NotifyPropertyChanged("TripIDField");
                }
            }
        }

        string fromAddress;
        public string FromAddress
        {
            get
            {
                return this.fromAddress;
            }
            set
            {
                if (this.fromAddress != value)
                {
                    this.NotifyPropertyChanging("FromAddress");
                    this.fromAddress = value;
                    this.NotifyPropertyChanged("FromAddress");
                }
            }
        }

        string toAddress;
        public string ToAddress
        {
            get
            {
                return this.toAddress;
            }
            set
            {
                if (this.toAddress != value)
                {
                    this.NotifyPropertyChanging("ToAddress");
                    this.toAddress = value;
                    this.NotifyPropertyChanged("ToAddress");
                }
            }
        }

        /// <summary>
        /// new DateTime(ticks) gives a time of unspecified kind, so the stored value is shown as it
        /// is, with no time-zone conversion.
        /// </summary>
        long startDateTimeTicks;
        public long StartDateTimeTicks
        {
            get
            {
                return this.startDateTimeTicks;
            }
            set
            {
                if (this.startDateTimeTicks != value)
                {
                    this.NotifyPropertyChanging("StartDateTimeTicks");
                    this.startDateTimeTicks = value;
                    this.NotifyPropertyChanged("StartDateTimeTicks");
                }
            }
        }

        long stopDateTimeTicks;
        public long StopDateTimeTicks
        {
            get
            {
                return this.stopDateTimeTicks;
            }
            set
            {
                if (this.stopDateTimeTicks != value)
                {
                    this.NotifyPropertyChanging("StopDateTimeTicks");
                    this.stopDateTimeTicks = value;
                    this.NotifyPropertyChanged("StopDateTimeTicks");
                }
            }
        }

        /// <summary>
        /// How the trip was recorded: 0 by the GPS tracker, anything else entered by hand.
        /// </summary>
        int createdBy;
        /// <summary>
        /// IsAuto and IsManually are derived from this value.
        /// </summary>
        public int CreatedBy
        {
            get
            {
                return this.createdBy;
            }
            set
            {
                if (this.createdBy != value)
                {
                    this.NotifyPropertyChanging("CreatedBy");
                    this.createdBy = value;
                    this.NotifyPropertyChanged("CreatedBy");
                }
            }
        }

        /// <summary>
        /// Not stored, and raises nothing when set; ForceIsMapShownChanged tells the bound views.
        /// </summary>
        [Ignore]
        public bool IsMapShown { get; set; }

        #endregion

        #region bound texts

        /// <summary>
        /// Hand-entered trips are every CreatedBy value other than 0, for example 1 or -1.
        /// </summary>
        public bool IsAuto { get { return this.CreatedBy == 0; } }
        public bool IsManually { get { return !this.IsAuto; } }

        /// <summary>
        /// Read from App.Settings at every access, which reloads the settings when another user has
        /// become current.
        /// </summary>
        public bool UseTime { get { return App.Settings.UseTime; } }
        public bool UseOdometer { get { return App.Settings.UseOdometer; } }
        public bool UseIDField { get { return App.Settings.UseIDField; } }

        /// <summary>
        /// Formatted with the current culture's short date pattern.
        /// </summary>
        public string StartDateString { get { return new DateTime(this.StartDateTimeTicks).ToShortDateString(); } }
        public string StartTimeString { get { return new DateTime(this.StartDateTimeTicks).ToShortTimeString(); } }
        public string StopTimeString { get { return new DateTime(this.StopDateTimeTicks).ToShortTimeString(); } }
        /// <summary>
        /// Joins the two times, so a trip from 8:15 to 9:40 reads "8:15 AM - 9:40 AM" under an
        /// en-US culture.
        /// </summary>
        public string StartStopTimeString { get { return this.StartTimeString + " - " + this.StopTimeString; } }

        /// <summary>
        /// The "0" format rounds to whole units, so readings of 12345.6 and 12399.7 show as "12346
        /// - 12400".
        /// </summary>
        public string OdometerStartAndStopString { get { return this.OdometerStart.ToString("0") + " - " + this.OdometerStop.ToString("0"); } }

        public string DistanceString
        {
            // With UseDecimals a distance of 12.34 shows as "12.3" followed by UnitString, and
            // without it as "12"; the decimal separator follows the current culture.
            get
            {
                // Same rounding and unit as the report's total distance.
                return this.DistanceTotal.ToString(App.Settings.UseDecimals ? "0.0" : "0") + App.Settings.UnitString;
            }
        }

        public string DistanceCalculatedText { get { return this.DistanceText; } }

        /// <summary>
        /// The pin shows whether this trip's route is the one on the map.
        /// </summary>
        public FileImageSource MapPin { get { return this.IsMapShown ? "icon_map_pin_selected.png" : "icon_map_pin.png"; } }

        /// <summary>
        /// Read from the stored reject history each time, so a rejection made or withdrawn shows
        /// after ForceIsRejectedChanged.
        /// </summary>
        public bool IsRejected { get { return TripRejectHistory.Get(this.TripID, (int)this.ReportID) != null; } }
        /// <summary>
        /// The reject history block is shown exactly when the trip is rejected.
        /// </summary>
        public bool ShowRejectHistory { get { return this.IsRejected; } }
        /// <summary>
        /// The button toggles: a rejected trip offers to cancel the rejection, and any other trip
        /// offers to reject.
        /// </summary>
        public string RejectButtonText { get { return LocalizationManager.GetString(this.IsRejected ? "ButtonCancelReject" : "ButtonReject"); } }
        public string RejectedHistoryCaption { get { return LocalizationManager.GetString("TripRejectedCaption"); } }
        /// <summary>
        /// An empty string when the trip is not rejected; otherwise the stored reason is read from
        /// the history.
        /// </summary>
        public string RejectedReasonText { get { return this.IsRejected ? TripRejectHistory.Get(this.TripID, (int)this.ReportID).Reason : ""; } }

        /// <summary>
        /// Call after setting IsMapShown, since that property raises no notification and MapPin
        /// depends on it.
        /// </summary>
        public void ForceIsMapShownChanged()
        {
            this.NotifyPropertyChanged("IsMapShown");
            this.NotifyPropertyChanged("MapPin");
        }

        /// <summary>
        /// Call after a trip rejection is stored or removed; these four properties read the history
        /// and have no setter that could notify.
        /// </summary>
        public void ForceIsRejectedChanged()
        {
            this.NotifyPropertyChanged("IsRejected");
            this.NotifyPropertyChanged("ShowRejectHistory");
            this.NotifyPropertyChanged("RejectButtonText");
            this.NotifyPropertyChanged("RejectedReasonText");
        }

        #endregion
    }
}

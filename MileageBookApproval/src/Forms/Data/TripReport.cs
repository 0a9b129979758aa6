/*
 * Keeps the local store of trip reports that are waiting for approval, one set per signed-in user,
 * and exposes their fields and derived display text for data binding. Reports arrive as server XML
 * through CreateOrUpdateFromXml. That method either updates the stored row or inserts a new
 * Waiting row, and FromXmlModel also creates or updates the report's trips, reject history and
 * sixty-days total items. Trips are loaded lazily from the Trip table, and the visibility of the
 * reject history is read once and cached, so counts and icons reflect what this instance first
 * read. TripGroup wraps a list of trips under a date or text header for grouped list display.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Forms.Utilities;
using TalteLor.Approval.Xml;
using MileageBookApprovalApp;
using static MileageBook.Approval.Forms.RejectHistoryVisivility;

namespace MileageBook.Approval.Forms.Data
{
    /// <summary>
    /// A list of trips under a header key. The BIND_ constants are the names of its properties for
    /// binding.
    /// </summary>
    public class TripGroup : List<Trip>
    {
        public const string BIND_KEY                            = "Key";
        public const string BIND_FULLDATETIMESTRING             = "FullDateTimeString";

        public delegate string GetKeyDelegate(Trip item);

        public string Key { get; set; }
        /// <summary>
        /// Another name for Key: it reads and writes the same value, so setting either changes
        /// both.
        /// </summary>
        public string Key2 
        {
            get { return this.Key; }
            set { this.Key = value; }
        }

        public string ShortKey { get; set; }
        /// <summary>
        /// Only the DateTime constructor sets this. With the string constructors it stays at its
        /// default of 1 January 0001, and FullDateTimeString renders that date.
        /// </summary>
        DateTime DateTime { get; set; }

        public string FullDateTimeString
        {
            // Long date formats that already show the weekday are left alone; others get the
            // localized day name put in front. If the day name were empty, Contains("") is true,
            // so nothing would be prepended.
            get
            {
                string dayOfWeek = GetDayOfWeek;
                string dateString = DateTime.ToLongDateString();
                if (!dateString.Contains(dayOfWeek))
                {
                    dateString = dayOfWeek + " " + dateString;
                }
                return dateString;
            }
        }

        public string GetDayOfWeek
        {
            get
            {
                // All seven DayOfWeek values are matched, so the empty fallback below is reached
                // only for an out-of-range enum value.
                switch (DateTime.DayOfWeek)
                {
                    case DayOfWeek.Monday:      return LocalizationManager.GetString("DayOfWeekMonday");
                    case DayOfWeek.Tuesday:     return LocalizationManager.GetString("DayOfWeekTuesday");
                    case DayOfWeek.Wednesday:   return LocalizationManager.GetString("DayOfWeekWednesday");
                    case DayOfWeek.Thursday:    return LocalizationManager.GetString("DayOfWeekThursday");
                    case DayOfWeek.Friday:      return LocalizationManager.GetString("DayOfWeekFriday");
                    case DayOfWeek.Saturday:    return LocalizationManager.GetString("DayOfWeekSaturday");
                    case DayOfWeek.Sunday:      return LocalizationManager.GetString("DayOfWeekSunday");
                }
                return "";
            }
        }

        public TripGroup(string key) { Key = key; ShortKey = key; }
        public TripGroup(string key, string shortkey) { Key = key; ShortKey = shortkey; }
        public TripGroup(string key, List<Trip> srcList) : base(srcList) { Key = key; ShortKey = key; }
        public TripGroup(string key, string shortkey, List<Trip> srcList) : base(srcList) { Key = key; ShortKey = shortkey; }
        /// <summary>
        /// Sets Key to the short date text in the current culture but leaves ShortKey null, unlike
        /// the other constructors, which copy a key into it.
        /// </summary>
        public TripGroup(DateTime dateTime, List<Trip>  trips) : base (trips)
        {
            this.DateTime = dateTime;
            this.Key = dateTime.ToShortDateString();
        }
    }

    public class TripReport : BaseUserEntity
    {
        public const string BIND_FROMTO_DATE        = "FromToDateString";
        public const string BIND_USERNAME			= "UserName";
        public const string BIND_TOTAL_AMOUNT		= "TotalAmountString";
        public const string BIND_TOTAL_DISTANCE		= "TotalDistanceString";
        public const string BIND_TOTAL_TRIPS		= "TotalTripsString";
        public const string BIND_TOTAL_REJECTED_TRIPS = "TotalRejectedTripsString";
        public const string BIND_TOTAL_AUTO			= "TotalAuto";
        public const string BIND_TOTAL_MANUALL		= "TotalManuall";
        public const string BIND_ICON_TOTAL_REJECTED = "IconTotalRejected";
        public const string BIND_ICON_TOTAL_REJECTED_VISIBLE = "IconVisibleRejected";
        public const string BIND_CALCULATION_LOG    = "CalculationLogHTML";
        public const string BIND_SHOW_REJECT_HISTORY = "ShowRejectHistory";
        public const string BIND_REJECT_HISTORY_TEXT = "RejectHistoryText";

        /// <summary>
        /// Stamped into every new instance by the constructor below.
        /// </summary>
        static int currentVersion = 1;
        /// <summary>
        /// Starts as DontKnow so the first read of IsRejectHistoryVisible queries the history
        /// table, and later reads reuse the stored answer.
        /// </summary>
        RejectHistoryVisiblity isRejectHistoryVisible = RejectHistoryVisiblity.DontKnow;

        public TripReport()
        {
            this.Version = currentVersion;
        }

        #region Reject History

        public RejectHistoryVisiblity IsRejectHistoryVisible
        {
            get
            {
                
                // The table is queried only once per instance. History that changes afterwards is
                // not picked up until a new TripReport is loaded. Convert.ToInt32 throws
                // OverflowException if ReportID is outside the int range.
                if (isRejectHistoryVisible == RejectHistoryVisiblity.DontKnow)
                {
                    if (TripRejectHistory.ShowRejectTrips(Convert.ToInt32(ReportID)) == false)
                    {
                        isRejectHistoryVisible = RejectHistoryVisiblity.NotVisible;
                    }
                    else
                    {
                        isRejectHistoryVisible = RejectHistoryVisiblity.IsVisible;
                    }
                }
                return isRejectHistoryVisible;
            }
        }

        public bool ShowRejectHistory
        {
            get
            {
                if (IsRejectHistoryVisible == RejectHistoryVisiblity.IsVisible)
                {
                    return true;
                }
                return false;
            }
        }

        public string RejectHistoryText
        {
            get
            {
                // Queried again on every read, with no caching. If any history item carries a
                // nonzero OriginalReportID, the text for earlier rejected trips is used; otherwise
                // the plain rejected-trips text is used, which also covers an empty history.
                if (TripRejectHistory.GetRejectTrips(Convert.ToInt32(ReportID)).Where(X => X.OriginalReportID != 0).ToList().Count > 0)
                {
                    return LocalizationManager.GetString("TripReportPreviousRejectedTrips");
                }
                return LocalizationManager.GetString("TripReportRejctedTrips");
            }
        }

        #endregion

        #region crud functions

        /// <summary>
        /// Scoped to the current user, so another user's report with the same ID is not returned.
        /// Returns the first match, or null when there is none.
        /// </summary>
        public static TripReport GetTripReportFromReportID(int reportID)
        {
            var reports = ApprovalDataContext.ExecuteTripReportSelectStatement(App.DataContext.TripReports.Where(report => report.UserID == App.AppStorage.CurrentUserID && report.ReportID == reportID));
            if (reports.Count > 0)
            {
                return reports[0];
            }
            return null;
        }

        public static List<TripReport> GetAllTripReports()
        {
            return ApprovalDataContext.ExecuteTripReportSelectStatement(App.DataContext.TripReports.Where(report => report.UserID == App.AppStorage.CurrentUserID));
        }

        /// <summary>
        /// Counts only Waiting reports, not all stored ones, and loads the full list to get the
        /// count.
        /// </summary>
        public static int NumberOfTripReports()
        {
            return GetWaitingTripReports().Count;
        }

        public static List<TripReport> GetWaitingTripReports()
        {
            return ApprovalDataContext.ExecuteTripReportSelectStatement(App.DataContext.TripReports.Where(report => report.UserID == App.AppStorage.CurrentUserID && report.StateRaw == (int)ApprovalState.Waiting));
        }

        public override void Delete()
        {
            // Child rows are removed before base.Delete removes the report row itself, so no trips
            // or history are left pointing at a missing report. They are keyed by the server's
            // ReportID, and the coordinates by the UniqueID of this report's trips.
            ApprovalDataContext.ExecuteDeleteFromStatement("DELETE FROM TripRejectHistory WHERE TripRejectHistory.UserID == " + App.AppStorage.CurrentUserID + " AND TripRejectHistory.ReportID == " + this.ReportID);
            ApprovalDataContext.ExecuteDeleteFromStatement("DELETE FROM SixtyDaysRuleSheetTotalItem WHERE SixtyDaysRuleSheetTotalItem.UserID == " + App.AppStorage.CurrentUserID + " AND SixtyDaysRuleSheetTotalItem.ReportID == " + this.ReportID);
            // Trips must be read here, while their rows still exist, because coordinates are found
            // through each trip's UniqueID and not through the report. Reading Trips after the
            // Trip delete below would return no trips, and the coordinates would be left behind.
            foreach (var trip in this.Trips)
                foreach (var coordinate in TripCoordinate.GetTripCoordinates(trip.UniqueID))
                    coordinate.Delete();
            ApprovalDataContext.ExecuteDeleteFromStatement("DELETE FROM Trip WHERE Trip.UserID == " + App.AppStorage.CurrentUserID + " AND Trip.ReportID == " + this.ReportID);
            // The report row itself goes last.
            base.Delete();
        }

        public static void DeleteAllReports()
        {
            // Clears every table for the current user only. Coordinates are removed here with one
            // UserID-scoped statement rather than trip by trip, and the report rows go last, after
            // their children.
            ApprovalDataContext.ExecuteDeleteFromStatement("DELETE FROM TripRejectHistory WHERE TripRejectHistory.UserID == " + App.AppStorage.CurrentUserID);
            ApprovalDataContext.ExecuteDeleteFromStatement("DELETE FROM TripCoordinate WHERE TripCoordinate.UserID == " + App.AppStorage.CurrentUserID);
            ApprovalDataContext.ExecuteDeleteFromStatement("DELETE FROM SixtyDaysRuleSheetTotalItem WHERE SixtyDaysRuleSheetTotalItem.UserID == " + App.AppStorage.CurrentUserID);
            ApprovalDataContext.ExecuteDeleteFromStatement("DELETE FROM Trip WHERE Trip.UserID == " + App.AppStorage.CurrentUserID );
            ApprovalDataContext.ExecuteDeleteFromStatement("DELETE FROM TripReport WHERE TripReport.UserID == " + App.AppStorage.CurrentUserID );
        }

        public static void CreateOrUpdateFromXml(TalteLor.Approval.Xml.TripReport xml)
        {
            // Looked up within the current user's reports, so an ID held by another user leads to
            // a new insert.
            TripReport report = GetTripReportFromReportID(xml.ID);   
            if (report != null)
            {
                // The existing row keeps its State and UserID, because FromXmlModel does not touch
                // them.
                report.FromXmlModel(xml);
                report.Update();
            }
            else
            {
                report = new TripReport();
                // UserID is set before FromXmlModel so the report belongs to the current user.
                // Trips and history are written during FromXmlModel, before Insert adds the report
                // row.
                report.UserID = App.AppStorage.CurrentUserID;
                report.FromXmlModel(xml);
                report.State = ApprovalState.Waiting;
                report.Insert();
            }
        }
        #endregion

        #region properties

        /// <summary>
        /// Each persisted property below follows one pattern: the setter does nothing when the
        /// value is unchanged. Otherwise it raises PropertyChanging, stores the value and raises
        /// PropertyChanged, so bindings are told only of real changes.
        /// </summary>
        long	reportID;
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
        /// Dates are stored as long tick counts. The [Ignore] DateTime wrappers below are left out
        /// of the table by sqlite-net and convert on each access.
        /// </summary>
        long		createdDateTimeTicks;
        public long CreatedDateTimeTicks
        {
            get
            {
                return this.createdDateTimeTicks;
            }
            set
            {
                if (this.createdDateTimeTicks != value)
                {
                    this.NotifyPropertyChanging("CreatedDateTimeTicks");
                    this.createdDateTimeTicks = value;
                    this.NotifyPropertyChanged("CreatedDateTimeTicks");
                }
            }
        }

        long		fromDateTimeTicks;
        public long FromDateTimeTicks
        {
            get
            {
                return this.fromDateTimeTicks;
            }
            set
            {
                if (this.fromDateTimeTicks != value)
                {
                    this.NotifyPropertyChanging("FromDateTimeTicks");
                    this.fromDateTimeTicks = value;
                    this.NotifyPropertyChanged("FromDateTimeTicks");
                }
            }
        }

        long		toDateTimeTicks;
        public long ToDateTimeTicks
        {
            get
            {
                return this.toDateTimeTicks;
            }
            set
            {
                if (this.toDateTimeTicks != value)
                {
                    this.NotifyPropertyChanging("ToDateTimeTicks");
                    this.toDateTimeTicks = value;
                    this.NotifyPropertyChanged("ToDateTimeTicks");
                }
            }
        }

        [Ignore]
        public DateTime FromDateTime
        {
            get
            {
                // A stored value of 0 gives 1 January 0001. The result has
                // DateTimeKind.Unspecified whatever kind was set.
                return new DateTime(FromDateTimeTicks);
            }
            set
            {
                FromDateTimeTicks = value.Ticks;
            }
        }

        [Ignore]
        public DateTime ToDateTime
        {
            get
            {
                return new DateTime(ToDateTimeTicks);
            }
            set
            {
                ToDateTimeTicks = value.Ticks;
            }
        }

        [Ignore]
        public string FromToDateString
        {
            get
            {
                // Short dates in the current culture joined by " - ", for example "01/03/2024 -
                // 31/03/2024" under a day-first culture.
                return FromDateTime.ToShortDateString() + " - " + ToDateTime.ToShortDateString();
            }
        }

        string		userName;
        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                if (this.userName != value)
                {
                    // The binding constant holds the same text as the property name, so the events
                    // carry "UserName".
                    this.NotifyPropertyChanging(BIND_USERNAME);
                    this.userName = value;
                    this.NotifyPropertyChanged(BIND_USERNAME);
                }
            }
        }
        /// <summary>
        /// Stored form of State. ApprovalState is kept as its integer value.
        /// </summary>
        int			stateRaw;
        public int StateRaw
        {
            get
            {
                return this.stateRaw;
            }
            set
            {
                if (this.stateRaw != value)
                {
                    this.NotifyPropertyChanging("StateRaw");
                    this.stateRaw = value;
                    this.NotifyPropertyChanged("StateRaw");
                }
            }
        }

        [Ignore]
        public ApprovalState State
        {
            get
            {
                // The cast does not check the value, so an integer with no matching ApprovalState
                // member still yields an enum value.
                return (ApprovalState)StateRaw;
            }
            set
            {
                this.StateRaw = Convert.ToInt32(value);
            }
        }

        string		rejectComment;
        public string RejectComment
        {
            get
            {
                return this.rejectComment;
            }
            set
            {
                if (this.rejectComment != value)
                {
                    this.NotifyPropertyChanging("RejectComment");
                    this.rejectComment = value;
                    this.NotifyPropertyChanged("RejectComment");
                }
            }
        }

        int			actionTakenByUserID;
        public int ActionTakenByUserID
        {
            get
            {
                return this.actionTakenByUserID;
            }
            set
            {
                if (this.actionTakenByUserID != value)
                {
                    this.NotifyPropertyChanging("ActionTakenByUserID");
                    this.actionTakenByUserID = value;
                    this.NotifyPropertyChanged("ActionTakenByUserID");
                }
            }
        }

        long		actionTakenDateTimeTicks;
        public long ActionTakenDateTimeTicks
        {
            get
            {
                return this.actionTakenDateTimeTicks;
            }
            set
            {
                if (this.actionTakenDateTimeTicks != value)
                {
                    this.NotifyPropertyChanging("ActionTakenDateTimeTicks");
                    this.actionTakenDateTimeTicks = value;
                    this.NotifyPropertyChanged("ActionTakenDateTimeTicks");
                }
            }
        }

        [Ignore]
        public DateTime ActionTakenDateTime
        {
            get
            {
                return new DateTime(ActionTakenDateTimeTicks);
            }
            set
            {
                ActionTakenDateTimeTicks = value.Ticks;
            }
        }

        decimal		totalDistance;
        public decimal TotalDistance
        {
            get
            {
                return this.totalDistance;
            }
            set
            {
                if (this.totalDistance != value)
                {
                    this.NotifyPropertyChanging("TotalDistance");
                    this.totalDistance = value;
                    this.NotifyPropertyChanged("TotalDistance");
                }
            }
        }

        decimal		numberOfTrips;
        /// <summary>
        /// The count sent by the server, not a count of the locally stored trips. TotalTrips counts
        /// those instead.
        /// </summary>
        public decimal NumberOfTrips
        {
            get
            {
                return this.numberOfTrips;
            }
            set
            {
                if (this.numberOfTrips != value)
                {
                    this.NotifyPropertyChanging("NumberOfTrips");
                    this.numberOfTrips = value;
                    this.NotifyPropertyChanged("NumberOfTrips");
                }
            }
        }

        [Ignore]
        public string DistanceTypeString
        {
            get
            {
                return App.Settings.UnitString;
            }
        }

        [Ignore]
        public string TotalDistanceString
        {
            get
            {
                // Appends the unit text with no space. For example, 12.34 with decimals on gives
                // "12.3" followed by the unit, and with decimals off gives "12". The decimal
                // separator comes from the current culture.
                if (App.Settings.UseDecimals == true)
                {
                    return this.TotalDistance.ToString("0.0") + DistanceTypeString;
                }
                return this.TotalDistance.ToString("0") + DistanceTypeString;
            }
        }

        decimal		totalAmount;
        public decimal TotalAmount
        {
            get
            {
                return this.totalAmount;
            }
            set
            {
                if (this.totalAmount != value)
                {
                    this.NotifyPropertyChanging("TotalAmount");
                    this.totalAmount = value;
                    this.NotifyPropertyChanged("TotalAmount");
                }
            }
        }

        [Ignore]
        public string TotalAmountString
        {
            get
            {
                // Always two decimals, for example 7.5 gives "7.50". No currency symbol is added.
                return this.TotalAmount.ToString("0.00");
            }
        }

        string		calculationLog;
        public string CalculationLog
        {
            get
            {
                return this.calculationLog;
            }
            set
            {
                if (this.calculationLog != value)
                {
                    this.NotifyPropertyChanging("CalculationLog");
                    this.calculationLog = value;
                    this.NotifyPropertyChanged("CalculationLog");
                }
            }
        }

        [Ignore]
        public int TotalTrips
        {
            get
            {
                // A null list, possible if Trip.GetAllTrips returns null, counts as zero. Only
                // trips that are not rejected are counted.
                if (this.Trips != null)
                {
                    return this.Trips.Where(X => X.IsRejected == false).Count();
                }
                return 0;
            }
        }

        [Ignore]
        public string TotalTripsString
        {
            get
            {
                return this.TotalTrips.ToString();
            }
        }

        [Ignore]
        public string TotalRejectedTripsString
        {
            get
            {
                if (this.Trips != null)
                {
                    return this.Trips.Where(X => X.IsRejected == true).Count().ToString();
                }
                return "0";
            }
        }

        List<Trip>	trips;

        /// <summary>
        /// Loaded on first access and cached for the life of this instance. Trips added or removed
        /// in the table afterwards are not seen unless the report is loaded again.
        /// </summary>
        [Ignore]
        public List<Trip> Trips
        {
            get
            {
                if (trips == null)
                {
                    trips = Trip.GetAllTrips(this);
                }
                return trips;
            }
        }

        public string TotalAuto 
        { 
            get 
            { 
                // Counts by the trips' own flags. Auto and manual counts are computed separately
                // and are not required to add up to the total.
                return Trips.Where(X => X.IsAuto).ToList().Count.ToString(); 
            } 
        }
        public string TotalManuall 
        { 
            get 
            { 
                return Trips.Where(X => X.IsManually).ToList().Count.ToString(); 
            } 
        }

        public string IconTotalRejected
        {
            get
            {
                // Picks a numbered badge image: 0 gives "icon_rejected_0.png", 3 gives
                // "icon_rejected_3.png", and any count above 9, such as 12, gives
                // "icon_rejected_10.png".
                int numberInList = Trips.Where(X => X.IsRejected).ToList().Count;
                if (numberInList > 9)
                {
                    return "icon_rejected_10.png";
                }
                return "icon_rejected_" + numberInList.ToString() + ".png";
            }
        }

        public bool IconVisibleRejected
        {
            get
            {
                return Trips.Where(X => X.IsRejected).ToList().Count > 0;
            }
        }

        public HtmlWebViewSource CalculationLogHTML
        {
            get
            {
                // A null log is replaced with an empty string before the HTML source is built, so
                // a report with no log shows an empty page.
                return MBWebView.CreateHtmlSource(this.CalculationLog == null ? "" : this.CalculationLog);
            }
        }

        #endregion

        /// <summary>
        /// Copies the server's scalar fields onto this entity through the notifying setters. State,
        /// UserID, RejectComment and the ActionTaken fields are left unchanged. create_trips
        /// controls only the trips; reject history and sixty-days total items are processed
        /// whenever the XML contains them.
        /// </summary>
        public void FromXmlModel(TalteLor.Approval.Xml.TripReport xmlReport, bool create_trips = true)
        {
            this.ReportID               = xmlReport.ID;
            this.UserName       		= xmlReport.UserName;
            this.CreatedDateTimeTicks   = xmlReport.CreatedDateTimeTicks;
            this.FromDateTimeTicks      = xmlReport.FromDateTimeTicks;
            this.ToDateTimeTicks        = xmlReport.ToDateTimeTicks;
            this.CalculationLog         = xmlReport.CalculationLog;
            this.TotalAmount            = xmlReport.TotalAmount;
            this.TotalDistance          = xmlReport.TotalDistance;
            this.NumberOfTrips          = xmlReport.NumberOfTrips;
            
            if (create_trips == true)
            {
                if (xmlReport.Trips != null)
                {
                    foreach (var xmlTrip in xmlReport.Trips)
                    {
                        // Each trip receives the whole XML report as well as its own XML element.
                        Trip.CreateOrUpdateFromXml(xmlReport, xmlTrip);
                    }
                }
            }
            // A missing list is skipped, not treated as an error, and the same holds for the trips
            // and the total items.
            if (xmlReport.TripRejectHistoryItems != null)
            {
                foreach (var xmlRejectedTrip in xmlReport.TripRejectHistoryItems)
                {
                    // A history item sent again updates its stored row.
                    TripRejectHistory.CreateFromXml(xmlRejectedTrip);
                }
            }
            if (xmlReport.SixtyDaysRuleSheetTotalItems != null)
            {
                foreach (var xmlSixtyDaysRuleSheetTotalItem in xmlReport.SixtyDaysRuleSheetTotalItems)
                {
                    // A total item sent again updates its stored row.
                    SixtyDaysRuleSheetTotalItem.CreateFromXml(xmlSixtyDaysRuleSheetTotalItem);
                }
            }
        }
    }
}

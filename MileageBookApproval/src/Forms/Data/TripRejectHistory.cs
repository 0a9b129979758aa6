/*
 * Keeps one rejection record for each pair of server trip ID and report ID, for the current user.
 * Get looks up that pair. UpdateOrCreate and CreateFromXml both reuse the found record or start a
 * new one, fill it and store it through Save, which updates a record that has an ID and inserts
 * one that has none. UpdateOrCreate stamps the device's local time, while CreateFromXml takes
 * every field, the time included, from the server's item. RejectDateTime has no column of its own:
 * it is kept as ticks in RejectDateTimeTicks.
 */
using System;
using System.Collections.Generic;
using SQLite;
using MileageBookApprovalApp;

namespace MileageBook.Approval.Forms.Data
{
    /// <summary>
    /// A rejection of one trip in one report (both by the server's IDs), with its reason.
    /// </summary>
    public class TripRejectHistory : BaseUserEntity
    {
        static int currentVersion = 1;

        public TripRejectHistory()
        {
            this.Version = currentVersion;
        }

        public static TripRejectHistory Get(int tripID, int reportID)
        {
            var items = ApprovalDataContext.ExecuteTripRejectHistorySelectStatement(App.DataContext.TripRejectHistory.Where(item => item.UserID == App.AppStorage.CurrentUserID && item.TripID == tripID && item.ReportID == reportID));
            // Only the first match is used, and no match gives null.
            return items.Count > 0 ? items[0] : null;
        }

        public static List<TripRejectHistory> GetRejectTrips(int reportID)
        {
            // Gives all of the current user's rejections in that report, whatever trip they belong
            // to.
            return ApprovalDataContext.ExecuteTripRejectHistorySelectStatement(App.DataContext.TripRejectHistory.Where(item => item.UserID == App.AppStorage.CurrentUserID && item.ReportID == reportID));
        }

        public static bool ShowRejectTrips(int reportID)
        {
            // True when at least one rejection for the report is stored for the current user; the
            // whole list is loaded just to count it.
            return GetRejectTrips(reportID).Count > 0;
        }

        /// <summary>
        /// The approver's own rejection, stored once the server has it.
        /// </summary>
        public static void UpdateOrCreate(int tripID, int reportID, string reason)
        {
            // A new record gets only user, trip and report here, so OriginalReportID and
            // RejectedByName stay at 0 and null until CreateFromXml fills them from the server's
            // copy.
            var item = Get(tripID, reportID) ?? new TripRejectHistory { UserID = App.AppStorage.CurrentUserID, TripID = tripID, ReportID = reportID };
            item.Reason = reason;
            // DateTime.Now is the device's local time, whereas CreateFromXml takes the time the
            // server sends.
            item.RejectDateTime = DateTime.Now;
            item.Save();
        }

        /// <summary>
        /// An item the server sends again updates the stored one for that trip and report.
        /// </summary>
        public static void CreateFromXml(TalteLor.Approval.Xml.TripRejectHistory xml)
        {
            // Matching on trip and report means an item sent again overwrites the stored record
            // instead of adding a second one. The user ID comes from the current user, not from
            // the XML.
            var item = Get(xml.TripID, xml.ReportID) ?? new TripRejectHistory { UserID = App.AppStorage.CurrentUserID, TripID = xml.TripID, ReportID = xml.ReportID };
            item.OriginalReportID = xml.OriginalReportID;
            item.RejectDateTime = xml.RejectDateTime;
            item.Reason = xml.Reason;
            item.RejectedByName = xml.RejectedByName;
            item.Save();
        }

        void Save()
        {
            // An ID of 0 marks a record that was never stored, so it is inserted; any other ID is
            // updated in place.
            if (this.ID != 0)
            {
                this.Update();
            }
            else
            {
                this.Insert();
            }
        }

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

        int reportID;
        public int ReportID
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

        int originalReportID;
        public int OriginalReportID
        {
            get
            {
                return this.originalReportID;
            }
            set
            {
                if (this.originalReportID != value)
                {
                    this.NotifyPropertyChanging("OriginalReportID");
                    this.originalReportID = value;
                    this.NotifyPropertyChanged("OriginalReportID");
                }
            }
        }

        /// <summary>
        /// This is the column that actually holds the rejection time; RejectDateTime reads and
        /// writes it.
        /// </summary>
        long rejectDateTimeTicks;
        public long RejectDateTimeTicks
        {
            get
            {
                return this.rejectDateTimeTicks;
            }
            set
            {
                if (this.rejectDateTimeTicks != value)
                {
                    this.NotifyPropertyChanging("RejectDateTimeTicks");
                    this.rejectDateTimeTicks = value;
                    this.NotifyPropertyChanged("RejectDateTimeTicks");
                }
            }
        }

        /// <summary>
        /// Ignore keeps this property out of the SQLite table. Setting it stores only value.Ticks,
        /// so the value's DateTime.Kind is lost and it reads back as Unspecified. A record whose
        /// ticks were never set reads as DateTime.MinValue.
        /// </summary>
        [Ignore]
        public DateTime RejectDateTime
        {
            get
            {
                return new DateTime(RejectDateTimeTicks);
            }
            set
            {
                RejectDateTimeTicks = value.Ticks;
            }
        }

        string reason;
        public string Reason
        {
            get
            {
                return this.reason;
            }
            set
            {
                // The string != operator compares content, so setting an equal string raises no
                // events, while null and the empty string count as different values.
                if (this.reason != value)
                {
                    this.NotifyPropertyChanging("Reason");
                    this.reason = value;
                    this.NotifyPropertyChanged("Reason");
                }
            }
        }

        string rejectedByName;
        public string RejectedByName
        {
            get
            {
                return this.rejectedByName;
            }
            set
            {
                if (this.rejectedByName != value)
                {
                    this.NotifyPropertyChanging("RejectedByName");
                    this.rejectedByName = value;
                    this.NotifyPropertyChanged("RejectedByName");
                }
            }
        }
    }
}

/*
 * Keeps the 60-days rule totals the server sends for each report, one row per user, report and
 * identifier. CreateFromXml inserts or updates the row for a received item, and GetItems reads a
 * report's rows back for the current user.
 */
using System.Collections.Generic;
using MileageBookApprovalApp;

namespace MileageBook.Approval.Forms.Data
{
    /// <summary>
    /// One line of a report's 60-days rule sheet: an identifier and its total.
    /// </summary>
    public class SixtyDaysRuleSheetTotalItem : BaseUserEntity
    {
        /// <summary>
        /// Stored in every new row through the constructor.
        /// </summary>
        static int currentVersion = 1;

        public SixtyDaysRuleSheetTotalItem()
        {
            this.Version = currentVersion;
        }

        public static List<SixtyDaysRuleSheetTotalItem> GetItems(long reportID)
        {
            // Only the current user's rows for this report are returned, in no set order.
            return ApprovalDataContext.ExecuteSixtyDaysRuleSheetTotalItemSelectStatement(App.DataContext.SixtyDaysRuleSheetTotalItems.Where(item => item.UserID == App.AppStorage.CurrentUserID && item.ReportID == reportID));
        }

        /// <summary>
        /// An identifier the server sends again for the same report updates its stored total.
        /// </summary>
        public static void CreateFromXml(TalteLor.Approval.Xml.SixtyDaysRuleSheetTotalItem xml)
        {
            // The lookup key is the current user, the report and the identifier, so rows created
            // here hold at most one row per identifier and report.
            var items = ApprovalDataContext.ExecuteSixtyDaysRuleSheetTotalItemSelectStatement(App.DataContext.SixtyDaysRuleSheetTotalItems.Where(item => item.UserID == App.AppStorage.CurrentUserID && item.ReportID == xml.ReportID && item.Identifier == xml.Identifier));
            // A new row takes its key from the xml; an existing row keeps its key and only its
            // total changes.
            var totalItem = items.Count > 0 ? items[0] : new SixtyDaysRuleSheetTotalItem { UserID = App.AppStorage.CurrentUserID, ReportID = xml.ReportID, Identifier = xml.Identifier };
            // The received total replaces the stored one rather than adding to it, so an
            // identifier sent with 5 and then with 7 ends at 7.
            totalItem.Total = xml.Total;
            // ID 0 marks a row that is not stored yet.
            if (totalItem.ID != 0)
            {
                totalItem.Update();
            }
            else
            {
                totalItem.Insert();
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

        string identifier;
        public string Identifier
        {
            get
            {
                return this.identifier;
            }
            set
            {
                if (this.identifier != value)
                {
                    this.NotifyPropertyChanging("Identifier");
                    this.identifier = value;
                    this.NotifyPropertyChanged("Identifier");
                }
            }
        }

        int total;
        public int Total
        {
            get
            {
                return this.total;
            }
            set
            {
                if (this.total != value)
                {
                    this.NotifyPropertyChanging("Total");
                    this.total = value;
                    this.NotifyPropertyChanged("Total");
                }
            }
        }
    }
}

/*
 * Describes one trip report for approval: the user name, created and period times as longs,
 * decimal totals, a calculation log, and three lists of trips, sixty-days-rule totals and reject
 * history. Each list serializes as a wrapper element with one named child per item.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    public class TripReport : XmlObject
    {
        public int ID { get; set; }
        public string UserName { get; set; }
        public long CreatedDateTimeTicks { get; set; }
        public long FromDateTimeTicks { get; set; }
        public long ToDateTimeTicks { get; set; }

        public string CalculationLog { get; set; }

        public decimal TotalAmount { get; set; }
        public decimal TotalDistance { get; set; }
        /// <summary>
        /// NumberOfTrips is a separate value and is not computed from Trips.
        /// </summary>
        public int NumberOfTrips { get; set; }

        [XmlArray("Trips")]
        [XmlArrayItem("Trip")]
        public List<Trip> Trips { get; set; }

        [XmlArray("SixtyDaysRuleSheetTotalItems")]
        [XmlArrayItem("SixtyDaysRuleSheetTotalItem")]
        public List<SixtyDaysRuleSheetTotalItem> SixtyDaysRuleSheetTotalItems { get; set; }

        [XmlArray("TripRejectHistoryItems")]
        [XmlArrayItem("TripRejectHistoryItem")]
        public List<TripRejectHistory> TripRejectHistoryItems { get; set; }
    }

    public class SixtyDaysRuleSheetTotalItem : XmlObject
    {
        public string Identifier { get; set; }
        public int Total { get; set; }
        public int ReportID { get; set; }
    }
}

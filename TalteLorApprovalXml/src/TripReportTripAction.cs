/*
 * Acts on one trip within a report by report and trip ID, with an action, comment and reject time.
 */
using System;

namespace TalteLor.Approval.Xml
{
    public class TripReportTripAction : XmlObject
    {
        public int ReportID { get; set; }
        public int TripID { get; set; }

        public TripReportActionType Action { get; set; }
        public string RejectComment { get; set; }
        public DateTime RejectDateTime { get; set; }
    }
}

/*
 * Records one trip rejection: trip, report and original report IDs, reject time as DateTime,
 * reason and the rejecter's name.
 */
using System;

namespace TalteLor.Approval.Xml
{
    public class TripRejectHistory : XmlObject
    {
        public int TripID { get; set; }
        public int ReportID { get; set; }
        public int OriginalReportID { get; set; }
        public DateTime RejectDateTime { get; set; }
        public string Reason { get; set; }
        public string RejectedByName { get; set; }
    }
}

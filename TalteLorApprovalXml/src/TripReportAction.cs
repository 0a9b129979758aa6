/*
 * Acts on a whole report by ID: approve, reject or cancel, by a user, with a reject comment.
 */
using System;

namespace TalteLor.Approval.Xml
{
    public class TripReportAction : XmlObject
    {
        public int ReportID { get; set; }

        public TripReportActionType Action { get; set; }
        public int ActionPerformedByUserID { get; set; }
        public string RejectComment { get; set; }
    }
}

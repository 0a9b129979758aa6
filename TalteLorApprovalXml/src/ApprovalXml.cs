using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    /// <summary>
    /// Request envelope sent to the server. Which of the optional parts are set decides the
    /// request.
    /// </summary>
    [XmlRoot("Approval")]
    public class ApprovalXml : XmlObject
    {
        public LoginInfo LoginInfo { get; set; }
        public TripIdentifier TripIdentifier { get; set; }
        public TripReportAction TripReportAction { get; set; }
        public TripReportTripAction TripReportTripAction { get; set; }
        public Reassign Reassign { get; set; }
        public Device Device { get; set; }

        /// <summary>
        /// Typed wrapper over the shared parser; throws if the document is not an Approval.
        /// </summary>
        public static ApprovalXml ParseXML(string xml)
        {
            return ParseXML(xml, typeof(ApprovalXml)) as ApprovalXml;
        }
    }
}

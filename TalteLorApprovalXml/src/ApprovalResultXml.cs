/*
 * Models the ApprovalResult XML document, which holds a result status, login type and settings,
 * plus approvers, a trip coordinate set and trip reports. ParseXML parses it through the shared
 * XmlObject parser.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    [XmlRoot("ApprovalResult")]
    [XmlInclude(typeof(Approver))]
    [XmlInclude(typeof(TripCoordinate))]
    public class ApprovalResultXml : XmlObject
    {
        public Result Result { get; set; }
        public LoginType LoginType { get; set; }
        public Settings Settings { get; set; }

        /// <summary>
        /// Lists serialize as a wrapper element with one child per item, e.g.
        /// &lt;Approvers&gt;&lt;Approver&gt;…&lt;/Approver&gt;&lt;/Approvers&gt;.
        /// </summary>
        [XmlArray("Approvers")]
        [XmlArrayItem("Approver")]
        public List<Approver> Approvers { get; set; }

        public TripCoordinateSet CoordinateSet { get; set; }

        [XmlArray("Reports")]
        [XmlArrayItem("Report")]
        public List<TripReport> Reports { get; set; }

        /// <summary>
        /// Throws if the document is not an ApprovalResult.
        /// </summary>
        public static ApprovalResultXml ParseXML(string xml)
        {
            return ParseXML(xml, typeof(ApprovalResultXml)) as ApprovalResultXml;
        }
    }
}

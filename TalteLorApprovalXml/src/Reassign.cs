/*
 * Carries a target approver user ID and a long-valued end time.
 */
using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    public class Reassign : XmlObject
    {
        public int ToApproverUserID { get; set; }
        public long UntilDateTimeTicks { get; set; }
    }
}

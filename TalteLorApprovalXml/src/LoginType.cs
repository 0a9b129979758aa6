/*
 * Wraps the single IsADUser flag returned in an ApprovalResult.
 */
using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    [XmlRoot("LoginType")]
    public class LoginType : XmlObject
    {
        public bool IsADUser { get; set; }
    }
}

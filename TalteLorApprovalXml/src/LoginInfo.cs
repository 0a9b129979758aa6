/*
 * Holds the login email and password, a last-sync value as a long, and the IsADUser flag.
 */
using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    [XmlRoot("LoginInfo")]
    public class LoginInfo : XmlObject
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public long LastSyncDateTimeTicks { get; set; }
        public bool IsADUser { get; set; }
    }
}

/*
 * Describes one approver by user ID, display name and department.
 */
using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    public class Approver : XmlObject
    {
        public int UserID { get; set; }
        public string Name { get; set; }
        public string DepartmentName { get; set; }
    }
}

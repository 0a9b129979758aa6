/*
 * Carries details of the client device and app, all as free strings, under a Device root when
 * serialized on its own.
 */
using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    [XmlRoot("Device")]
    public class Device : XmlObject
    {
        public string OS { get; set; }
        public string OSCodeName { get; set; }
        public string OSSDK { get; set; }
        public string OSVersion { get; set; }
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string AppVersion { get; set; }
    }
}

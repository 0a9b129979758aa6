/*
 * Holds the feature switches returned in an ApprovalResult, such as time, odometer and trip-type
 * use, plus the ID field label type and distance unit.
 */
using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    public class Settings : XmlObject
    {
        public bool UseTime { get; set; }
        public bool UseOdometer { get; set; }
        public bool UseTripTypes { get; set; }
        public bool UseDecimals { get; set; }
        public bool UseIDField { get; set; }
        public bool UseDistanceDeduction { get; set; }
        public IDFieldLableType IDFieldType { get; set; }
        public DistanceUnit Unit { get; set; }
        public bool AllowSingleTripRejection { get; set; }
    }
}

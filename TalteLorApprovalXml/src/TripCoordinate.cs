/*
 * One latitude/longitude point with a SortKey, serialized as a Coordinate element.
 */
using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    [XmlRoot("Coordinate")]
    public class TripCoordinate : XmlObject
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int SortKey { get; set; }
    }
}

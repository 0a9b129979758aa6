/*
 * Groups TripCoordinate points for the trip with Guid TripID, wrapping them as Coordinates with
 * one Coordinate element each.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    [XmlRoot("CoordinateSet")]
    public class TripCoordinateSet : XmlObject
    {
        public Guid TripID { get; set; }

        [XmlArray("Coordinates")]
        [XmlArrayItem("Coordinate")]
        public List<TripCoordinate> Coordinates { get; set; }
    }
}

/*
 * Identifies a trip by Guid; Trip inherits this UniqueID.
 */
using System;
using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    public class TripIdentifier : XmlObject
    {
        public Guid UniqueID { get; set; }
    }
}

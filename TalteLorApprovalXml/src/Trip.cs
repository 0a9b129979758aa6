/*
 * Describes one trip inside a TripReport. Because it derives from TripIdentifier, it serializes
 * both the Guid UniqueID and the integer TripID. Distances are doubles alongside a preformatted
 * DistanceText, and start and stop times are long values.
 */
using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    public class Trip : TripIdentifier
    {
        public int TripID { get; set; }
        public string TripName { get; set; }
        public string Notes { get; set; }
        public double OdometerStart { get; set; }
        public double OdometerStop { get; set; }
        public double Distance { get; set; }
        public double DistanceDeduction { get; set; }
        public double DistanceTotal { get; set; }
        public string DistanceText { get; set; }
        /// <summary>
        /// Serialized by enum member name, Business or Private.
        /// </summary>
        public TripType TripType { get; set; }
        public string TripTypeName { get; set; }
        public string TripIDField { get; set; }
        public string FromAddressFormatted { get; set; }
        public string ToAddressFormatted { get; set; }
        public long StartDateTimeTicks { get; set; }
        public long StopDateTimeTicks { get; set; }
        public int CreatedBy { get; set; }
    }
}

/*
 * Reports whether a request succeeded, with a ResultErrorCode for the outcome.
 */
using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    public class Result : XmlObject
    {
        public bool Success { get; set; }
        public ResultErrorCode ErrorCode { get; set; }
    }
}

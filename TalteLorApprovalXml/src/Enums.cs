/*
 * Defines the enumerations shared by the XML types. XmlSerializer writes each value as its member
 * name, so renaming a member changes the XML it reads and writes.
 */
namespace TalteLor.Approval.Xml
{
    public enum DistanceUnit
    {
        KM,
        Miles
    }

    /// <summary>
    /// Result carries one of these in its ErrorCode property.
    /// </summary>
    public enum ResultErrorCode
    {
        None,
        ReportAlreadyApproved,
        ReportAlreadyRejected,
        ReportCancelled,
        ReportDoesNotExists,
        InternalServerError,
        LoginUserDoesNotExists,
        LoginUserPasswordIncorrect,
        LoginUserDeactivated,
        LoginUserTrialEnded,
        LoginUserIsNotAnApprover
    }

    public enum TripReportActionType
    {
        Approved,
        Rejected,
        Cancelled,
    }

    public enum TripType
    {
        Business,
        Private
    }

    public enum IDFieldLableType
    {
        ID,
        Project,
        Case
    }
}

/*
 * Lists four states an approval can have: waiting, approved, rejected and finalized.
 */
namespace MileageBook.Approval.Forms.Data
{
    public enum ApprovalState
    {
        Waiting,
        Approved,
        Rejected,
        Finalized
    }
}

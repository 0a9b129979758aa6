using System;

namespace MileageBook.Approval.Forms.Connection
{
    /// <summary>
    /// Raised when the server could not be reached or its reply could not be read.
    /// </summary>
    public class FailedEventArgs : EventArgs
    {
    }
}

using System;

namespace MileageBook.Approval.Forms.Connection
{
    public class LoginTypeFoundEventArgs : EventArgs
    {
        /// <summary>
        /// True when the account signs in through AD.
        /// </summary>
        public bool IsADUser { get; set; }
    }
}

/*
 * Declares a click callback with the standard sender and EventArgs signature.
 */
using System;

namespace MileageBook.Approval.Forms.UI
{
    public delegate void ClickEventHandler(object sender, EventArgs e);
}

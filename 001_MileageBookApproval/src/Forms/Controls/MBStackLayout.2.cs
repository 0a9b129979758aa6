namespace MileageBook.Approval.Forms.Controls
{
    public enum SwipeDirection
    {
        SwipeLeftToRight,
        SwipeRightToLeft
    }

    public delegate void GestureEventHandler(object sender, SwipeEventArgs e);
}

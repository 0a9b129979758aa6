namespace MileageBook.Approval.Forms
{
    public static class RejectHistoryVisivility
    {
        /// <summary>
        /// DontKnow until the reject history has been looked up.
        /// </summary>
        public enum RejectHistoryVisiblity
        {
            DontKnow,
            IsVisible,
            NotVisible
        }
    }
}

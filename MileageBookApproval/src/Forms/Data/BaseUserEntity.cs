namespace MileageBook.Approval.Forms.Data
{
    /// <summary>
    /// A record that belongs to one logged-in user; the queries filter on UserID.
    /// </summary>
    public class BaseUserEntity : BaseEntity
    {
        int userID;
        public int UserID
        {
            get
            {
                return this.userID;
            }
            set
            {
                if (this.userID != value)
                {
                    this.NotifyPropertyChanging("UserID");
                    this.userID = value;
                    this.NotifyPropertyChanged("UserID");
                }
            }
        }
    }
}

/*
 * Base type for entities stored in SQLite that report property changes to listeners. ID and
 * Version setters raise PropertyChanging before and PropertyChanged after storing a new value, and
 * do nothing when the value is unchanged. Insert, Update and Delete each pass the entity to
 * ApprovalDataContext.Connection and then close that connection.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Data
{
    public class BaseEntity : INotifyPropertyChanged, INotifyPropertyChanging
    {
        private int id;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

        protected void NotifyPropertyChanging([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new System.ComponentModel.PropertyChangingEventArgs(propertyName));
            }
        }

        /// <summary>
        /// SQLite treats ID as the auto-incremented primary key, which Update and Delete use to
        /// find the row.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                if (id != value)
                {
                    // Changing is raised while the old value is still stored, so listeners can
                    // read it.
                    NotifyPropertyChanging();
                    id = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private int version;

        public int Version
        {
            get
            {
                return version;
            }
            set
            {
                if (version != value)
                {
                    NotifyPropertyChanging();
                    version = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public virtual void Update()
        {
            // Each persistence call closes the connection right after its single operation; the
            // method is virtual so subclasses can override it.
            ApprovalDataContext.Connection.Update(this);
            ApprovalDataContext.CloseConnection();
        }

        public virtual void Insert()
        {
            ApprovalDataContext.Connection.Insert(this);
            ApprovalDataContext.CloseConnection();
        }

        public virtual void Delete()
        {
            ApprovalDataContext.Connection.Delete(this);
            ApprovalDataContext.CloseConnection();
        }
    }
}

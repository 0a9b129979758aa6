/*
 * Stores the route points of a trip for the current user and gives them back in SortKey order.
 * CreateOrUpdateFromXml replaces a trip's stored points with the ones received as XML: it deletes
 * each stored point, inserts the new set with one InsertAll call and then closes the shared
 * connection. ToPosition turns a point into a Xamarin.Forms map position. Each property setter
 * raises change notifications before and after a real change, and does nothing when the value is
 * the same.
 */
using System;
using System.Collections.Generic;
using MileageBookApprovalApp;

namespace MileageBook.Approval.Forms.Data
{
    /// <summary>
    /// One point of a trip's route, tied to the trip by its UniqueID.
    /// </summary>
    public class TripCoordinate : BaseUserEntity
    {
        static int currentVersion = 1;

        public TripCoordinate()
        {
            this.Version = currentVersion;
        }

        public static List<TripCoordinate> GetTripCoordinates(Guid tripID)
        {
            // Only the current user's points of that trip are selected, sorted by SortKey
            // ascending, so points stored with keys 3, 1 and 2 come back as 1, 2, 3.
            return ApprovalDataContext.ExecuteTripCoordinateSelectStatement(App.DataContext.TripCoordinates.Where(coordinate => coordinate.UserID == App.AppStorage.CurrentUserID && coordinate.TripID == tripID).OrderBy(coordinate => coordinate.SortKey));
        }

        /// <summary>
        /// The points received replace the ones stored for the trip.
        /// </summary>
        public static void CreateOrUpdateFromXml(Guid tripID, List<TalteLor.Approval.Xml.TripCoordinate> xmlCoordinates)
        {
            // Deletion runs before the null check, so a null list clears the trip's route and
            // stores nothing in its place; an empty list also ends with no points.
            foreach (var stored in GetTripCoordinates(tripID))
            {
                stored.Delete();
            }
            if (xmlCoordinates == null)
            {
                return;
            }
            var coordinates = new List<TripCoordinate>();
            // Each point keeps the SortKey sent with it; nothing here renumbers the points or
            // rejects duplicate keys.
            foreach (var xml in xmlCoordinates)
            {
                coordinates.Add(new TripCoordinate { UserID = App.AppStorage.CurrentUserID, TripID = tripID, Latitude = xml.Latitude, Longitude = xml.Longitude, SortKey = xml.SortKey });
            }
            // All new points go in through a single InsertAll call, and the connection is closed
            // only after that call.
            ApprovalDataContext.Connection.InsertAll(coordinates);
            ApprovalDataContext.CloseConnection();
        }

        public Xamarin.Forms.Maps.Position ToPosition()
        {
            // Latitude comes first, in the order the Position constructor expects.
            return new Xamarin.Forms.Maps.Position(this.Latitude, this.Longitude);
        }

        Guid tripID;
        public Guid TripID
        {
            get
            {
                return this.tripID;
            }
            set
            {
                // Setting the value it already holds raises no change events; every setter in this
                // class uses the same guard.
                if (this.tripID != value)
                {
                    this.NotifyPropertyChanging("TripID");
                    this.tripID = value;
                    this.NotifyPropertyChanged("TripID");
                }
            }
        }

        double latitude;
        public double Latitude
        {
            get
            {
                return this.latitude;
            }
            set
            {
                if (this.latitude != value)
                {
                    this.NotifyPropertyChanging("Latitude");
                    this.latitude = value;
                    this.NotifyPropertyChanged("Latitude");
                }
            }
        }

        double longitude;
        public double Longitude
        {
            get
            {
                return this.longitude;
            }
            set
            {
                if (this.longitude != value)
                {
                    this.NotifyPropertyChanging("Longitude");
                    this.longitude = value;
                    this.NotifyPropertyChanged("Longitude");
                }
            }
        }

        int sortKey;
        public int SortKey
        {
            get
            {
                return this.sortKey;
            }
            set
            {
                if (this.sortKey != value)
                {
                    this.NotifyPropertyChanging("SortKey");
                    this.sortKey = value;
                    this.NotifyPropertyChanged("SortKey");
                }
            }
        }
    }
}

/*
 * Holds a map route as a list of positions and signals changes through three one-way bindable
 * flags, Update, ClearRoute and CenterMapCamera. Each flag's setter also raises a property-changed
 * notification. The UpdateMap overloads replace RoutePositions and then set Update, and the
 * coordinate overload sets ClearRoute first. CenterCamera only sets its flag, and nothing here
 * resets any flag to false.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MileageBook.Approval.Forms.Data;
using MileageBook.Approval.Forms.UI;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Position = Xamarin.Forms.Maps.Position;

namespace MileageBook.Approval.Forms.Controls
{
    public class MBMap : Map
    {
        public static readonly BindableProperty PinImageProperty = BindableProperty.Create("PinImage", typeof(string), typeof(MBMap), default(string),BindingMode.OneWay);

        public string PinImage
        {
            get { return (string)GetValue(PinImageProperty); }
            set { SetValue(PinImageProperty, value); }
        }

        public static readonly BindableProperty UpdateProperty = BindableProperty.Create("Update", typeof (bool), typeof (MBMap), default (bool), BindingMode.OneWay);

        public bool Update
        {
            get { return (bool) GetValue(UpdateProperty); }
            set
            {
                SetValue(UpdateProperty, value);
                // The parameterless OnPropertyChanged picks up the caller name "Update" through
                // CallerMemberName, so a change is announced even when the flag is already true
                // and SetValue raises nothing.
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty ClearRouteProperty = BindableProperty.Create("ClearRoute", typeof(bool), typeof(MBMap), default(bool),BindingMode.OneWay);

        public bool ClearRoute
        {
            get { return (bool)GetValue(ClearRouteProperty); }
            set
            {
                SetValue(ClearRouteProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty CenterMapCameraProperty = BindableProperty.Create("CenterMapCamera", typeof (bool), typeof (MBMap), default (bool), BindingMode.OneWay);

        public bool CenterMapCamera
        {
            get { return (bool)GetValue(CenterMapCameraProperty); }
            set
            {
                SetValue(CenterMapCameraProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every UpdateMap call replaces this list instead of changing it, and the private setter
        /// keeps outside code from swapping it.
        /// </summary>
        public List<Position> RoutePositions { get; private set; }
        public Color RouteColor { get; set; }
        public Trip Trip { get; set; }

        public MBMap()
        {
            PinImage = ImageSources.MapPin;
            RoutePositions = new List<Position>();
            RouteColor = Color.Blue;
        }
        public MBMap(MapSpan span) : base(span)
        {
            PinImage = ImageSources.MapPin;
            RoutePositions = new List<Position>();
            RouteColor = Color.Blue;
        }

        public void UpdateMap(Position[] route)
        {
            // Copies the array into a new list and hands it to the list overload.
            UpdateMap(new List<Position>(route));
        }

        public void UpdateMap(List<Position> route)
        {
            // Stores the caller's own list, so later changes the caller makes to it show through
            // RoutePositions.
            RoutePositions = route;
            Update = true;
        }

        public void UpdateMap(List<TripCoordinate> route)
        { 
            // A null route leaves the positions and all flags untouched.
            if (route == null)
                return;
            // Unlike the other overloads, this one signals that the old route should be cleared
            // before it announces the new one.
            ClearRoute = true;
            var positions = new List<Position>();
            foreach (var coordinate in route)
            {
                positions.Add(coordinate.ToPosition());
            }
            RoutePositions = positions;
            Update = true;
        }

        public void CenterCamera()
        {
            CenterMapCamera = true;
        }

    }
}

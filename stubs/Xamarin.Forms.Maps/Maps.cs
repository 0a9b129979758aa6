// Stands in for Xamarin.Forms.Maps (the map element of Xamarin.Forms): the members the app calls.
using System;
using Xamarin.Forms;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        /// <summary>
        /// The meters are dropped in this stub, which has no Meters property, unlike Xamarin.Forms,
        /// where a Distance keeps them.
        /// </summary>
        public Distance(double meters)
        {
        }

        public static Distance FromKilometers(double kilometers)
        {
            return new Distance(kilometers * 1000.0);
        }
    }

    public sealed class MapSpan
    {
        /// <summary>
        /// Center and radius are ignored here, unlike Xamarin.Forms, whose MapSpan exposes them.
        /// </summary>
        public MapSpan(Position center, Distance radius)
        {
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), default(MapType));

        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), default(bool));

        public Map()
        {
        }

        public Map(MapSpan region)
        {
        }

        public MapType MapType
        {
            get { return (MapType)GetValue(MapTypeProperty); }
            set { SetValue(MapTypeProperty, value); }
        }

        public bool IsShowingUser
        {
            get { return (bool)GetValue(IsShowingUserProperty); }
            set { SetValue(IsShowingUserProperty, value); }
        }
    }
}

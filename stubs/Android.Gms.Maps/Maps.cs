// Stands in for Google Play services' map view (Android.Gms.Maps and .Model): nothing is drawn;
// each GoogleMap keeps its polylines with their points, its markers and its camera.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Widget;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public sealed class GoogleMapOptions : Java.Lang.Object
    {
        /// <summary>Drawing only.</summary>
        public GoogleMapOptions InvokeMapType(int mapType)
        {
            return this;
        }
    }

    public class MapView : FrameLayout
    {
        GoogleMap map;
        bool loaded;
        readonly List<IOnMapReadyCallback> waiting = new List<IOnMapReadyCallback>();

        public MapView(Context context, GoogleMapOptions options) : base(context)
        {
        }

        /// <summary>
        /// Empty here, so the map loads on GetMapAsync even without OnCreate; Google's MapView
        /// needs its activity's lifecycle calls forwarded to it, starting with OnCreate.
        /// </summary>
        public void OnCreate(Bundle savedInstanceState)
        {
        }

        public void OnResume()
        {
        }

        // Drawing only.
        public void OnPause() { }
        public void OnDestroy() { }

        /// <summary>
        /// The map is handed to the callback later, on the main thread, as Google's view does: the
        /// first map loads in the background and is ready only after work already queued (such as
        /// the view's first layout) has run; a loaded map comes on the next turn.
        /// </summary>
        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            if (map == null)
            {
                map = new GoogleMap();
                AndroidPhone.Post(() => AndroidPhone.Post(() =>
                {
                    loaded = true;
                    foreach (var first in waiting)
                        first.OnMapReady(map);
                    waiting.Clear();
                }));
            }
            if (!loaded)
            {
                waiting.Add(callback);
                return;
            }
            var ready = map;
            AndroidPhone.Post(() => callback.OnMapReady(ready));
        }
    }

    public sealed class UiSettings : Java.Lang.Object
    {
        public bool ZoomControlsEnabled { get; set; }
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal LatLngBounds Bounds { get; set; }
        internal float? Zoom { get; set; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate ZoomTo(float zoom)
        {
            return new CameraUpdate { Zoom = zoom };
        }

        /// <summary>
        /// Only moves the centre to the middle of the bounds, keeps the zoom and ignores padding.
        /// Google's update also zooms so the bounds fit, and this form fails on a map that has not
        /// been laid out yet.
        /// </summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding)
        {
            return new CameraUpdate { Bounds = bounds };
        }

        /// <summary>
        /// As above: width, height and padding are ignored and the zoom is kept.
        /// </summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int width, int height, int padding)
        {
            return new CameraUpdate { Bounds = bounds };
        }
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;
        public const int MapTypeSatellite = 2;
        public const int MapTypeHybrid = 4;

        readonly List<Polyline> polylines = new List<Polyline>();
        readonly List<Marker> markers = new List<Marker>();
        CameraPosition camera = new CameraPosition(new LatLng(0, 0), 2, 0, 0);

        public bool MyLocationEnabled { get; set; }
        public UiSettings UiSettings { get; } = new UiSettings();

        /// <summary>A copy of where the camera is, as Google's map returns one.</summary>
        public CameraPosition CameraPosition => new CameraPosition(camera.Target, camera.Zoom, camera.Tilt, camera.Bearing);

        public IReadOnlyList<Polyline> Polylines => polylines.ToArray();
        public IReadOnlyList<Marker> Markers => markers.ToArray();

        public Polyline AddPolyline(PolylineOptions options)
        {
            var polyline = new Polyline(this, options);
            polylines.Add(polyline);
            return polyline;
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            markers.Add(marker);
            return marker;
        }

        internal void Remove(Polyline polyline) => polylines.Remove(polyline);

        internal void Remove(Marker marker) => markers.Remove(marker);

        public void Clear()
        {
            polylines.Clear();
            markers.Clear();
        }

        public void MoveCamera(CameraUpdate update)
        {
            camera = new CameraPosition(update.Bounds?.Center ?? camera.Target, update.Zoom ?? camera.Zoom, camera.Tilt, camera.Bearing);
        }

        /// <summary>
        /// Moves at once and calls OnFinish before returning, ignoring the duration; Google's map
        /// animates over that time and calls OnFinish later.
        /// </summary>
        public void AnimateCamera(CameraUpdate update, int durationMs, ICancelableCallback callback)
        {
            MoveCamera(update);
            callback?.OnFinish();
        }

        public interface ICancelableCallback
        {
            void OnFinish();
        }

        public class CameraChangeEventArgs : EventArgs
        {
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public sealed class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }
        public LatLng Northeast { get; }
        /// <summary>
        /// Takes a plain average of the corners, while Google's bounds wrap longitude across the
        /// 180th meridian and centre such bounds differently.
        /// </summary>
        public LatLng Center => new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2);

        public sealed class Builder : Java.Lang.Object
        {
            readonly List<LatLng> points = new List<LatLng>();

            public Builder Include(LatLng point)
            {
                points.Add(point);
                return this;
            }

            /// <summary>Fails without any point, as Google's builder does.</summary>
            public LatLngBounds Build()
            {
                if (points.Count == 0)
                    throw new InvalidOperationException("no included points");
                return new LatLngBounds(
                    new LatLng(points.Min(p => p.Latitude), points.Min(p => p.Longitude)),
                    new LatLng(points.Max(p => p.Latitude), points.Max(p => p.Longitude)));
            }
        }
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom, float tilt, float bearing)
        {
            Target = target;
            Zoom = zoom;
            Tilt = tilt;
            Bearing = bearing;
        }

        public LatLng Target;
        public float Zoom;
        public float Tilt;
        public float Bearing;
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId)
        {
            return new BitmapDescriptor();
        }
    }

    public sealed class PolylineOptions : Java.Lang.Object
    {
        internal readonly List<LatLng> Points = new List<LatLng>();
        internal bool IsVisible = true;

        public PolylineOptions Add(LatLng point)
        {
            Points.Add(point);
            return this;
        }

        public PolylineOptions Visible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        // Drawing only.
        public PolylineOptions Geodesic(bool geodesic) => this;
        public PolylineOptions InvokeWidth(float width) => this;
        public PolylineOptions InvokeColor(int color) => this;
    }

    public sealed class Polyline : Java.Lang.Object
    {
        readonly Android.Gms.Maps.GoogleMap map;
        List<LatLng> points;

        internal Polyline(Android.Gms.Maps.GoogleMap map, PolylineOptions options)
        {
            this.map = map;
            points = new List<LatLng>(options.Points);
            Visible = options.IsVisible;
        }

        /// <summary>
        /// A copy of the line's points, as Google's map hands out; adding to the copy leaves the
        /// line as it is until the list is set back.
        /// </summary>
        public IList<LatLng> Points
        {
            get => new List<LatLng>(points);
            set => points = new List<LatLng>(value);
        }

        public bool Visible { get; set; }

        public void Remove() => map.Remove(this);
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        internal string Title;

        /// <summary>
        /// The position is dropped, so a Marker here has none, while Google's options keep it and
        /// the marker is placed there.
        /// </summary>
        public MarkerOptions SetPosition(LatLng latlng)
        {
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        /// <summary>Drawing only.</summary>
        public MarkerOptions SetIcon(BitmapDescriptor iconDescriptor) => this;
    }

    public sealed class Marker : Java.Lang.Object
    {
        readonly Android.Gms.Maps.GoogleMap map;

        internal Marker(Android.Gms.Maps.GoogleMap map, MarkerOptions options)
        {
            this.map = map;
            Title = options.Title;
        }

        public string Title { get; set; }
        public string Snippet { get; set; }
        /// <summary>Drawing only.</summary>
        public void ShowInfoWindow() { }

        public void Remove() => map.Remove(this);
    }
}

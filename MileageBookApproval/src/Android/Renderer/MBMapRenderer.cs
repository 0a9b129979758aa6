/*
 * Draws a trip's route on a Google map inside MBMap. Initialize creates the MapView when an
 * element attaches and requests the map asynchronously, and OnMapReady stores it. The route is
 * drawn by the sequence InitMapLine, BulkUpdateMapLine, PlotRoute: it clears the map, adds start
 * and end markers, fills a polyline from RoutePositions and frames the route in the camera. That
 * sequence runs after the first layout, again in OnMapReady if layout came first, and on each
 * Update property change. CenterMapCamera and ClearRoute each run a single step.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Widget;
using MileageBook.Approval.Forms;
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Forms.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;


[assembly: ExportRenderer(typeof(MBMap), typeof(MileageBook.Approval.Android.Renderer.MBMapRenderer))]
namespace MileageBook.Approval.Android.Renderer
{
    public class MBMapRenderer : ViewRenderer,  IOnMapReadyCallback
    {
        private MapView map_view;
        private GoogleMap map;
        /// <summary>
        /// This is the polyline that BulkUpdateMapLine fills; InitMapLine removes it and creates it
        /// again.
        /// </summary>
        private global::Android.Gms.Maps.Model.Polyline mapLine = null;
        private Marker markerStart;
        private Marker markerEnd;

        private LatLngBounds.Builder bounds;  // This variable is *not* a part of Xamarin, it's a part for Android, so we don't need to prefix it with anything.
        private global::Android.Content.Context localContext;
        /// <summary>
        /// Stays true until the first OnLayout; OnMapReady uses it to tell whether a first draw was
        /// already attempted.
        /// </summary>
        private bool layoutUpdate = true;
        /// <summary>
        /// Holds the markers added by AddMarker; each InitMapLine removes them and empties the
        /// list.
        /// </summary>
        private List<Marker> markerList = new List<Marker>();

        public MBMapRenderer(global::Android.Content.Context context) : base(context)
        {
            localContext = context;
        }

        public MBMap FormsMap
        {
            get
            {
                return (MBMap)this.Element;
            }
        }

        private void Initialize()
        {
            // Only one MapView is created per renderer; later element changes reuse it.
            if (map_view != null)
                return;

            GoogleMapOptions options = new GoogleMapOptions();
            int mapType;
            // Every map type other than Hybrid and Satellite, Street included, uses the normal
            // map.
            switch (FormsMap.MapType)
            {
                case MapType.Hybrid:
                    mapType = GoogleMap.MapTypeHybrid;
                    break;
                case MapType.Satellite:
                    mapType = GoogleMap.MapTypeSatellite;
                    break;
                case MapType.Street:
                    mapType = GoogleMap.MapTypeNormal;
                    break;
                default:
                    mapType = GoogleMap.MapTypeNormal;
                    break;
            }
            options.InvokeMapType(mapType);

            map_view = new MapView(localContext, options);
            SetNativeControl(map_view);

            map_view.SetMinimumWidth((int)FormsMap.WidthRequest);
            map_view.SetMinimumHeight((int)FormsMap.HeightRequest);

            // MapView needs its lifecycle calls forwarded: OnCreate here, OnResume in OnMapReady,
            // and OnPause and OnDestroy in Dispose.
            map_view.OnCreate(global::Android.OS.Bundle.Empty);
            // The map arrives later through this renderer's OnMapReady.
            map_view.GetMapAsync(this);
        }        

        public void OnMapReady(GoogleMap googleMap)
        {
            map = googleMap;

            if (map != null)
            {
                // CameraPosition is a copy; the zoom is applied by moving the camera.
                map.MoveCamera(CameraUpdateFactory.ZoomTo(13));
                map.MyLocationEnabled = false;
                map.UiSettings.ZoomControlsEnabled = false;
            }
            //This is an important line
            map_view.OnResume();        

            // A first layout that came before the map was ready drew nothing: draw the route now.
            if (!layoutUpdate)
            {
                InitMapLine();
                BulkUpdateMapLine(FormsMap.RoutePositions);
                PlotRoute();
            }
        }

        private void InitMapLine()
        {
            if (mapLine != null)
            {
                mapLine.Remove();
                mapLine = null;
            }
            if (markerList.Count > 0)
            {
                foreach (Marker m in markerList)
                    m.Remove();
                markerList.Clear();
            }

            if (map != null)
            {
                // Clear also removes the polylines that PlotRoute added earlier, which no field
                // keeps track of.
                map.Clear();
                PolylineOptions linesOptions = new PolylineOptions();
                linesOptions.Visible(true);
                linesOptions.Geodesic(true);
                linesOptions.InvokeWidth(7);
                linesOptions.InvokeColor(Xamarin.Forms.Color.Blue.ToAndroid());
                mapLine = map.AddPolyline(linesOptions);
            }
        }

        /// <summary>
        /// Adds a marker at the position with the title, and with the address as its snippet, then
        /// opens its info window. It uses the drawable named by FormsMap.PinImage as the icon when
        /// one exists, otherwise the default icon. It returns the marker, which is also kept in
        /// markerList, or null when there is no map.
        /// </summary>
        private Marker AddMarker(Position position, string title, string address)
        {
            if (map!=null)
            {
                string packageName = Context.PackageName;
                int pinid = Resources.GetIdentifier(FormsMap.PinImage, "drawable", packageName);
                BitmapDescriptor pin = pinid > 0 ? BitmapDescriptorFactory.FromResource(pinid) : null;
                
                MarkerOptions markerOptions = new MarkerOptions();
                markerOptions.SetPosition(Convert(position));
                if (pin != null)
                    markerOptions.SetIcon(pin);

                markerOptions.SetTitle(title);
                Marker marker = map.AddMarker(markerOptions);
                if (marker != null)
                {
                    marker.Snippet = address;
                    marker.ShowInfoWindow();
                    markerList.Add(marker);
                    return marker;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends every position to mapLine, builds camera bounds from them, and animates the
        /// camera to frame them.
        /// </summary>
        private void BulkUpdateMapLine(List<Position> positions)
        {
            if (mapLine==null)
                return;

            bounds = new LatLngBounds.Builder();
            bool updateMap = false;
            // With no positions, no markers are added and the camera is not moved. Bounds is
            // dropped only when the map has a trip, and a later CenterMap then does nothing.
            if (positions.Count == 0)
            {
                if (FormsMap.Trip!=null && !updateMap)
                    bounds = null;
            }
            else
            {
                updateMap = true;
                int count = positions.Count;
                int lastposition = count - 1;
                // The start and end markers take the first and last positions; with one position,
                // both sit on it. Trip is read without a null check here, so a route with
                // positions needs a trip.
                markerStart = AddMarker(positions[0], LocalizationManager.GetString("TripStartPosition"), FormsMap.Trip.FromAddress);
                markerEnd = AddMarker(positions[lastposition], LocalizationManager.GetString("TripStopPosition"), FormsMap.Trip.ToAddress);
                int currpos = 0;
                int prevpos = -1;
                // Points hands out a copy of the line's points, so the line gets the list back.
                IList<LatLng> points = mapLine.Points;

                foreach (var position in positions)
                {
                    LatLng latlng = Convert(position);
                    points.Add(latlng);
                    bounds.Include(latlng);
                    prevpos = currpos;
                    currpos++;
                }
                mapLine.Points = points;
                // With exactly one position, prevpos is 0, so that point is included a second
                // time.
                if (currpos==1)
                    bounds.Include(Convert(positions[prevpos]));
            }
            if (updateMap)
                CenterMap();
        }

        /// <summary>
        /// Animates the camera over one second to fit the bounds, with 25 pixels of padding.
        /// </summary>
        private void CenterMap()
        {
            if (map == null || bounds==null)
                return;

            try
            {
                map.AnimateCamera(CameraUpdateFactory.NewLatLngBounds(bounds.Build(), 25), 1000, null);
            }
            catch (Exception)
            {
                // The first form needs the map view to be laid out already, while this fallback
                // passes an explicit size. Build throws when no point was included, and then both
                // attempts fail silently.
                try
                {
                    map.AnimateCamera(CameraUpdateFactory.NewLatLngBounds(bounds.Build(), 25, 50, 50), 1000, null);
                }
                catch (Exception)
                {
                }
            }
        }

        static LatLng Convert(Xamarin.Forms.Maps.Position p)
        {
            return new LatLng(p.Latitude, p.Longitude);
        }

        /// <summary>
        /// Adds a second, separate polyline with the same style from the same RoutePositions. No
        /// field keeps it, so only the next map.Clear in InitMapLine removes it.
        /// </summary>
        private void PlotRoute()
        {
            if (Element==null || map==null)
                return;

            PolylineOptions polyoptions = new PolylineOptions();
            polyoptions.Visible(true);
            polyoptions.Geodesic(true);
            polyoptions.InvokeWidth(7);
            polyoptions.InvokeColor(Color.Blue.ToAndroid());

            foreach (Position position in FormsMap.RoutePositions)
            {
                polyoptions.Add(Convert(position));
            }
            map.AddPolyline(polyoptions);
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            // Configure the control
            if (e.NewElement != null)
            {
                Initialize();
            }
        }

        private void Map_CameraChange(object sender, GoogleMap.CameraChangeEventArgs e)
        {
        }

        /// <summary>
        /// Reacts to property names the element raises: Update redraws the route, CenterMapCamera
        /// frames the camera again using the bounds from the last update, and ClearRoute removes
        /// the line and markers.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == "Update")
            {
                InitMapLine();
                BulkUpdateMapLine(FormsMap.RoutePositions);
                PlotRoute();
            }

            if (e.PropertyName == "CenterMapCamera")
            {
                CenterMap();
            }

            if (e.PropertyName == "ClearRoute")
            {
                InitMapLine();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The map view's lifecycle ends with the renderer's.
            if (disposing && map_view != null)
            {
                map_view.OnPause();
                map_view.OnDestroy();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the first layout schedules a draw, and it is posted to the main thread so it runs
        /// after layout returns. If the map is not ready by then, OnMapReady draws instead, because
        /// layoutUpdate is already false.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            if (layoutUpdate)
            {
                layoutUpdate = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    InitMapLine();
                    BulkUpdateMapLine(FormsMap.RoutePositions);
                    PlotRoute();
                });
            }
        }
    }
}

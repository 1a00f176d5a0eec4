/*
 * Shows productivity locations on a Google map above a scrolling list, with a filter panel that
 * drives the queries. When the panel reports a filter, OnDataInserted fetches a filter guid and
 * then the first page of locations, and on success SetUpMap rebuilds the pins and an optional
 * radius circle around the device position. The _pins list mirrors the pins placed on the map, so
 * a list selection can be matched by location guid and the camera moved to it. Scrolling shrinks
 * the map grid, and each fetch moves the view model through loading, then success or error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Annotations;
using Telneria.Helpers;
using Telneria.Models.Api.LocationsModels;
using Telneria.Pages.Locations;
using Telneria.Pages.Productivity.Widgets;
using Telneria.ViewModels.Productivity;
using TelneRia.Pages.Locations.LocationMap;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using static TelneRia.Pages.Locations.LocationMap.LocationMap;

namespace Telneria.Pages.Productivity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductivityPage
    {
        /// <summary>
        /// Full map height that ScrollView_OnScrolled shrinks from as the list scrolls.
        /// </summary>
        private const int GridHeight = 400;
        private readonly Color _circleColor;

        public ProductivityPage()
        {
            // The circle fill is the amber colour with its alpha multiplied by 0.6.
            _circleColor = Color.FromHex("ffc107").MultiplyAlpha(0.6);
            // The view model and pin list are set before InitializeComponent, so handlers and
            // bindings wired in XAML find them ready.
            _model = new ProductivityViewModel();
            BindingContext = _model;
            _offset = 0;
            _pins = new List<LocationMapPin>();
            InitializeComponent();
            MapGrid.HeightRequest = GridHeight;
            // InitMap runs after InitializeComponent because it needs the GMap control that the
            // XAML creates.
            InitMap();
        }

        private void InitMap()
        {
            var myPos = new Position(GeolocationHelper.MyPosition.Latitude, GeolocationHelper.MyPosition.Longitude);

            GMap.UiSettings.MapToolbarEnabled = false;
            GMap.UiSettings.ZoomGesturesEnabled = true;
            GMap.UiSettings.RotateGesturesEnabled = false;
            GMap.UiSettings.TiltGesturesEnabled = false;
            // The map can be zoomed but not panned, rotated or tilted, so apart from zooming the
            // camera moves only through code.
            GMap.UiSettings.ScrollGesturesEnabled = false;
            GMap.UiSettings.ZoomControlsEnabled = false;
            GMap.UiSettings.MyLocationButtonEnabled = false;
            GMap.UiSettings.CompassEnabled = false;
            GMap.UiSettings.IndoorLevelPickerEnabled = false;
            GMap.MyLocationEnabled = false;

            // The start span uses MinRadius, converted from km to miles because Distance.FromMiles
            // expects miles.
            GMap.MoveToRegion(MapSpan.FromCenterAndRadius(myPos, Distance.FromMiles(UnitOfMeasurementHelper.FromKmToMiles(ProductivityFilterEventArgs.MinRadius))));
        }

        /// <summary>
        /// Clears the map's pins and circles together with _pins, keeping the lookup list in step
        /// with the map. A radiusKm of 0 skips both the zoom and the circle.
        /// </summary>
        private void SetUpMap(int radiusKm = 0)
        {
            GMap.Pins.Clear();
            GMap.Circles.Clear();
            _pins.Clear();

            var myPos = new Position(GeolocationHelper.MyPosition.Latitude, GeolocationHelper.MyPosition.Longitude);

            if (radiusKm != 0)
            {
                GMap.MoveToRegion(MapSpan.FromCenterAndRadius(myPos, Distance.FromMiles(UnitOfMeasurementHelper.FromKmToMiles(radiusKm))));

                // Distance takes metres, so a 5 km radius becomes 5000.
                var circle = new Circle
                {
                    Radius = new Distance(radiusKm * 1000),
                    Center = myPos,
                    FillColor = _circleColor,
                    StrokeColor = Color.Transparent
                };
                GMap.Circles.Add(circle);
            }

            // A single result zooms the camera onto its pin, overriding the radius span. With zero
            // or several results the camera stays on the radius span, or on the previous region
            // when the radius is 0.
            if (_model.ListItems.Count == 1)
            {
                Location location = _model.ListItems[0].Location;
                var locMapPin = new LocationMapPin
                {
                    Pin = new Pin
                    {
                        Icon = BitmapDescriptorFactory.DefaultMarker(Color.Red),
                        Type = PinType.Place,
                        Label = location.core.address.fullAddress,
                        Position = new Position(location.core.geoPosition.latitude, location.core.geoPosition.longitude)
                    },
                    Location = location
                };
                _pins.Add(locMapPin);
                GMap.Pins.Add(locMapPin.Pin);
                ChangeMapPosition(locMapPin.Pin);
            }
            else
            {
                foreach (ProductivityListItemViewModel item in _model.ListItems)
                {
                    Location location = item.Location;
                    var locMapPin = new LocationMapPin
                    {
                        Pin = new Pin
                        {
                            Icon = BitmapDescriptorFactory.DefaultMarker(Color.Red),
                            Type = PinType.Place,
                            Label = location.core.address.fullAddress,
                            Position = new Position(location.core.geoPosition.latitude, location.core.geoPosition.longitude)
                        },
                        Location = location
                    };
                    _pins.Add(locMapPin);
                    GMap.Pins.Add(locMapPin.Pin);
                }
            }
        }

        /// <summary>
        /// Animates to the pin at a fixed zoom level of 17, closer than any radius span.
        /// </summary>
        private void ChangeMapPosition(Pin pin)
        {
            CameraUpdate cameraPosition = CameraUpdateFactory.NewPositionZoom(pin.Position, 17d);
            GMap.AnimateCamera(cameraPosition);
        }

        private void OnButtonClicked(object sender, EventArgs arg)
        {
            FilterPanel.Open();
        }

        private async void OnDataInserted(object sender, ProductivityFilterEventArgs args)
        {
            _model.SetLoading();

            // FetchLocations needs this guid, so the guid must be fetched before the locations.
            _filterGuid = await _model.FetchGuid(args);
            _productivityFilterEventArgs = args;

            // A new filter restarts paging from the first page.
            _offset = 0;
            NearbyLabel.Text = string.Format(TranslationHelper.Translate("generic_nearby_of_parametrized"),
                $"{args.Radius} {AppSettingsHelper.DistanceUnitOfMeasureText}");

            if (await _model.FetchLocations(_offset, _filterGuid, _productivityFilterEventArgs))
            {
                // The map is rebuilt only after a successful fetch, so the pins come from the new
                // ListItems.
                SetUpMap(args.RadiusInKm);
                FilterPanel.IsVisible = false;
                _model.SetSuccess();
            }
            else
            {
                _model.SetError();
            }
        }

        private async void OnFilterError(object o, EventArgs e)
        {
            await Task.Delay(1000);
            _model.SetError();
        }

        [CanBeNull] private ProductivityFilterEventArgs _productivityFilterEventArgs;

        private void OnPinClicked(object sender, PinClickedEventArgs args)
        {
        }

        /// <summary>
        /// Selecting a pin on the map also centres the camera on it.
        /// </summary>
        private void OnSelectedPinChanged(object sender, SelectedPinChangedEventArgs e)
        {
            if (e.SelectedPin != null)
            {
                ChangeMapPosition(e.SelectedPin);
            }
        }

        private void OnListItemSelected(object sender, ProductivityListItemEventArgs e)
        {
            Location loc = e.Location;
            // Matches on core.guid and takes the first match. If no pin matches, the camera stays
            // where it is.
            Pin locationPin = _pins
                .Where(p => p.Location.core.guid.Equals(loc.core.guid))
                .Select(p => p.Pin)
                .FirstOrDefault();
            if (locationPin != null)
            {
                ChangeMapPosition(locationPin);
            }
        }

        private void OnLocationDetailsRequested(object sender, ProductivityListItemEventArgs e)
        {
            // Passes _model.DeleteLocation to the detail page along with the location.
            CommonHelper.ManageDoubleClick(() => App.NavigationService.NavigateAsync(
                new LocationsDetailPage(e.Location, _model.DeleteLocation, null), true));
        }

        private void OnInfoWindowClicked(object sender, InfoWindowClickedEventArgs e)
        {
            // Opens the device's map app at the tapped pin's coordinates.
            CommonHelper.ManageDoubleClick(async () =>
                await GeolocationHelper.LaunchMap(e.Pin.Position.Latitude, e.Pin.Position.Longitude));
        }

        private readonly List<LocationMapPin> _pins;

        private void ScrollView_OnScrolled(object sender, ScrolledEventArgs e)
        {
            // Example: ScrollY 300 over a content height of 1200 gives 0.25, so the map shrinks to
            // 400 - 100 = 300. Past 0.5 nothing updates, so the map keeps its last height.
            double ratioVisible = e.ScrollY / ScrollViewWrapper.ContentSize.Height;

            if (ratioVisible <= 0.5)
            {
                // MAP HEIGHT
                double visibleHeadPartRequestHeight = GridHeight * ratioVisible;
                MapGrid.HeightRequest = GridHeight - visibleHeadPartRequestHeight;
            }
        }

        private void MissingConnectionRibbon_OnRetryTapped(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                _model.SetLoading();
                // Retry reloads the filter panel's data, not the location list.
                if (await FilterPanel.LoadData())
                {
                    _model.SetSuccess();
                }
                else
                {
                    _model.SetError();
                }
            });
        }

        /// <summary>
        /// Stays null until the first OnDataInserted completes its guid fetch.
        /// </summary>
        private string _filterGuid;
        private int _offset;

        private readonly ProductivityViewModel _model;
    }
}

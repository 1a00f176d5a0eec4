/*
 * Shows a map centred on the device position with coloured radius circles and pins for locations
 * and alarms, drawn from data the view model fetches. The constructor styles the count labels,
 * sets the slider from the stored radius and calls SetUpMap. SetUpMap runs FetchData, then clears
 * and redraws circles and pins; when a count exceeds its limit it shows count labels instead of
 * pins and freezes the map. The radius slider and the two layer switches each lead back to
 * SetUpMap, and taps on pins or circles open detail or list pages. WState is the binding context
 * and holds the loading state, the displayed radius text and the popup flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Settings;
using Telneria;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.LocationsModels;
using Telneria.Pages.Locations;
using Telneria.Pages.Locations.LocationMap;
using Telneria.Pages.Locations.LocationMap.OverlayWidgets;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;
using Position = Xamarin.Forms.GoogleMaps.Position;
using VisualElement = Xamarin.Forms.VisualElement;

namespace TelneRia.Pages.Locations.LocationMap
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationMap : ContentView
    {
        /// <summary>
        /// When locations are shown and there are more than this many, no location pins are drawn
        /// and LocLblsVisible switches the count labels on instead.
        /// </summary>
        private const int MaxLocations = 60;
        /// <summary>
        /// In alarm-only mode, more than this many alarms shows AlarmLbl in place of the alarm
        /// pins.
        /// </summary>
        private const int MaxAlarms = 70;
        /// <summary>
        /// Pairs each drawn pin with its location so OnPinClicked can find the location for a
        /// tapped pin.
        /// </summary>
        public struct LocationMapPin
        {
            public Pin Pin { get; set; }
            public Location Location { get; set; }
        }

        /// <summary>
        /// Kept in step with GMap.Pins: both are cleared and filled together in SetUpMap.
        /// </summary>
        private readonly List<LocationMapPin> _pins;
        private readonly WState _state;
        private readonly LocationMapViewModel _viewModel;
        /// <summary>
        /// The small-circle colour is also used for the big circle's stroke and for the single
        /// circle in alarm-only mode.
        /// </summary>
        private readonly Color _smallCircleColor, _bigCircleColor;

        public LocationMap(LocationMapViewModel model)
        {
            _pins = new List<LocationMapPin>();
            _viewModel = model;
            _state = new WState();
            _smallCircleColor = Color.FromHex("ff5722");
            _bigCircleColor = Color.FromHex("ffc107");
            // Bindings on this view resolve against WState, not against the view model.
            BindingContext = _state;

            InitializeComponent();

            FarLocLbl.TextColor = Color.Black;
            NearLocLbl.TextColor = Color.White;
            AlarmLbl.TextColor = Color.White;

            AlarmLbl.ImageSource = (FileImageSource) "ic_alarms";
            NearLocLbl.ImageSource = (FileImageSource) "ic_location";
            FarLocLbl.ImageSource = (FileImageSource) "ic_location";

            NearLocLbl.BgColor = _smallCircleColor.MultiplyAlpha(0.8);
            FarLocLbl.BgColor = _bigCircleColor.MultiplyAlpha(0.8);
            AlarmLbl.BgColor = ((Color) Application.Current.Resources["Accent"]).MultiplyAlpha(0.8);
            // The slider runs 0..1, so the stored radius, in the shown unit, is mapped onto it
            // linearly: radius 17 with MinRadius 2 and MaxRadius 32 gives (17-2)/30 = 0.5.
            Slider.Value = ((AppSettingsHelper.IsKmOn ? _viewModel.Radius : UnitOfMeasurementHelper.FromKmToMiles(_viewModel.Radius)) - _state.MinRadius) / (_state.MaxRadius - _state.MinRadius);

            SetUpMap();

            // Without alarm permission, FetchData requests locations only, whatever the switches
            // say, and BlockView locks the switches into that mode.
            if (!_viewModel.HasPermissionForAlarms)
            {
                BlockView();
            }
        }

        /// <summary>
        /// Returns at once if a fetch is already running. A second SetUpMap call during a fetch
        /// therefore skips fetching and redraws from whatever the view model holds. A false result
        /// or an exception ends in the error state, and success ends in the success state.
        /// </summary>
        private async Task FetchData()
        {
            if (_state.IsLoading)
            {
                return;
            }

            _state.SetLoading();

            await Task.Run(async () =>
            {
                try
                {
                    var ok = false;
                    // With permission, the switch states choose which sets are fetched: locations,
                    // alarms or both.
                    if (_viewModel.HasPermissionForAlarms)
                    {
                        ok = await _viewModel.FetchLocations(ShowLocationSwitch.IsToggled, ShowAlarmSwitch.IsToggled,
                            OnConnectionErrorCallback);
                    }
                    else
                    {
                        ok = await _viewModel.FetchLocations(true, false, OnConnectionErrorCallback);
                    }
                    if (ok)
                    {
                        // State changes raise property-changed events for bound UI, so they are
                        // posted to the main thread rather than set from the Task.Run thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _state.SetSuccess();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _state.SetError();
                        });
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _state.SetError();
                    });
                }
            });
        }

        /// <summary>
        /// Sets the error state as soon as the view model reports it. FetchData still sets a final
        /// state when FetchLocations returns.
        /// </summary>
        private void OnConnectionErrorCallback(ApiError err)
        {
            _state.SetError();
        }

        /// <summary>
        /// Forces locations-only mode and hides the switches, so alarms can't be turned on.
        /// </summary>
        private void BlockView()
        {
            ShowAlarmSwitch.IsToggled = false;
            ShowLocationSwitch.IsToggled = true;
            Separator.IsVisible = false;
            SwitchLayout.IsVisible = false;
        }

        /// <summary>
        /// Clears before the fetch so stale pins vanish while loading. It clears again after the
        /// await because another SetUpMap call, from the slider or a switch, may have drawn in
        /// between. async void: callers continue without waiting for the redraw.
        /// </summary>
        private async void SetUpMap()
        {
            GMap.Pins.Clear();
            GMap.Circles.Clear();
            _pins.Clear();

            await FetchData();

            GMap.Pins.Clear();
            GMap.Circles.Clear();
            _pins.Clear();

            // The alarm label appears only in alarm-only mode. For example, 71 alarms shows
            // AlarmLbl and hides AlarmIndicator, and the pin loop below draws no alarm pins
            // because 71 > MaxAlarms.
            if (_viewModel.HasPermissionForAlarms && !ShowLocationSwitch.IsToggled &&
                ShowAlarmSwitch.IsToggled)
            {
                if (_viewModel.WithAlarms.Count > MaxAlarms)
                {
                    AlarmLbl.IsVisible = true;
                    AlarmIndicator.Disappear();
                }
                else
                {
                    AlarmLbl.IsVisible = false;
                    AlarmIndicator.Appear();
                }
            }
            else
            {
                AlarmLbl.IsVisible = false;
            }

            // The legend takes the radius in km. _state.Radius gets it in the user's unit, rounded
            // to a whole number when miles are selected.
            DistanceLegend.Distance = _viewModel.Radius;
            _state.Radius = AppSettingsHelper.IsKmOn ? _viewModel.Radius : (int) Math.Round(UnitOfMeasurementHelper.FromKmToMiles(_viewModel.Radius));

            LocIndicator.NearLocationsNumber = _viewModel.NearLocationsNumber;
            LocIndicator.FarLocationsNumber = _viewModel.FarLocationsNumber;
            LocIndicator.LocationsNumber = _viewModel.LocationsNumber;

            NearLocLbl.Number = _viewModel.NearLocationsNumber;
            FarLocLbl.Number = _viewModel.FarLocationsNumber;
            AlarmLbl.Number = _viewModel.WithAlarms.Count;

            // For example, with locations shown and 61 locations, the labels become visible and
            // the pin loop below is skipped.
            _state.LocLblsVisible = ShowLocationSwitch.IsToggled && _viewModel.LocationsNumber > MaxLocations;
            AlarmIndicator.Number = _viewModel.WithAlarms.Count;

            // Everything is centred on GeolocationHelper.MyPosition as it stands when this redraw
            // runs.
            var position = new Position(GeolocationHelper.MyPosition.Latitude, GeolocationHelper.MyPosition.Longitude);

            GMap.UiSettings.MapToolbarEnabled = false;
            GMap.UiSettings.RotateGesturesEnabled = false;
            GMap.UiSettings.TiltGesturesEnabled = false;

            // When count labels replace pins, zoom and scroll are turned off and the map stays at
            // the region set below.
            if (_state.LocLblsVisible || AlarmLbl.IsVisible)
            {
                GMap.UiSettings.ZoomGesturesEnabled = false;
                GMap.UiSettings.ScrollGesturesEnabled = false;
            }
            else
            {
                GMap.UiSettings.ZoomGesturesEnabled = true;
                GMap.UiSettings.ScrollGesturesEnabled = true;
            }

            GMap.UiSettings.ZoomControlsEnabled = false;
            GMap.UiSettings.MyLocationButtonEnabled = false;
            GMap.UiSettings.CompassEnabled = false;
            GMap.UiSettings.IndoorLevelPickerEnabled = false;
            GMap.MyLocationEnabled = false;
            // The view model radius is in km, so it is converted to miles for Distance.FromMiles.
            // The visible region then has the same radius as the big circle.
            GMap.MoveToRegion(MapSpan.FromCenterAndRadius(position,
                Distance.FromMiles(UnitOfMeasurementHelper.FromKmToMiles(_viewModel.Radius))));
            
            if (ShowLocationSwitch.IsToggled)
            {
                // Circle radii are in metres: km × 1000 for the big circle and half that for the
                // small one. For example, 10 km gives 10000 m and 5000 m. Tapping the big circle
                // opens the far list and tapping the small one opens the near list.
                var bigCircle = new Circle {IsClickable = true, Radius = new Distance(_viewModel.Radius * 1000)};
                bigCircle.FillColor = _bigCircleColor.MultiplyAlpha(0.3);
                bigCircle.Center = position;
                bigCircle.StrokeColor = _smallCircleColor.MultiplyAlpha(1);

                bigCircle.Clicked += OnBigCircleClicked;

                GMap.Circles.Add(bigCircle);
                var smallCircle = new Circle {IsClickable = true, Radius = new Distance(_viewModel.Radius * 500)};
                smallCircle.FillColor = _smallCircleColor.MultiplyAlpha(0.4);
                smallCircle.Center = position;
                smallCircle.StrokeColor = Color.Transparent;

                smallCircle.Clicked += OnSmallCircleClicked;

                GMap.Circles.Add(smallCircle);
            }
            else
            {
                // Alarm-only mode draws one full-radius circle in the small-circle colour, and a
                // tap opens the alarm list.
                var bigCircle = new Circle {IsClickable = true, Radius = new Distance(_viewModel.Radius * 1000)};
                bigCircle.FillColor = _smallCircleColor.MultiplyAlpha(0.4);
                bigCircle.Center = position;
                bigCircle.StrokeColor = Color.Transparent;

                bigCircle.Clicked += OnAlarmCircleClicked;

                GMap.Circles.Add(bigCircle);
            }

            // Locations with a TDevice get blue pins and those without get gray pins. Each is also
            // recorded in _pins for tap lookup.
            if (ShowLocationSwitch.IsToggled && _viewModel.LocationsNumber <= MaxLocations)
            {
                foreach (var w in _viewModel.WithTDevice)
                {
                    var pin = new LocationMapPin
                    {
                        Location = w,
                        Pin = new Pin
                        {
                            Icon = BitmapDescriptorFactory.FromBundle("ic_pin_blue"),
                            Type = PinType.Place,
                            Label = " ",
                            Position = new Position(w.core.geoPosition.latitude, w.core.geoPosition.longitude)
                        }
                    };
                    _pins.Add(pin);
                    GMap.Pins.Add(pin.Pin);
                }
                
                foreach (var wo in _viewModel.WithoutTDevice)
                {
                    var pin = new LocationMapPin
                    {
                        Location = wo,
                        Pin = new Pin
                        {
                            Icon = BitmapDescriptorFactory.FromBundle("ic_pin_gray"),
                            Type = PinType.Place,
                            Label = " ",
                            Position = new Position(wo.core.geoPosition.latitude, wo.core.geoPosition.longitude)
                        }
                    };
                    _pins.Add(pin);
                    GMap.Pins.Add(pin.Pin);
                }
            }

            // Alarm pins are added whenever alarms are shown and within the limit, including when
            // location pins are drawn too.
            if (ShowAlarmSwitch.IsToggled && _viewModel.WithAlarms.Count <= MaxAlarms)
            {
                foreach (var w in _viewModel.WithAlarms)
                {
                    var pin = new LocationMapPin
                    {
                        Location = w,
                        Pin = new Pin
                        {
                            Icon = BitmapDescriptorFactory.FromBundle("ic_widget_alarm_red"),
                            Type = PinType.Place,
                            Label = " ",
                            Position = new Position(w.core.geoPosition.latitude, w.core.geoPosition.longitude)
                        }
                    };
                    _pins.Add(pin);
                    GMap.Pins.Add(pin.Pin);
                }
            }
        }


        /// <summary>
        /// Maps the final slider value (0..1) to a whole radius in the user's unit, truncating, and
        /// stores it in km. For example, with miles MaxRadius is 20, so 0.5 gives 2 + 0.5 × 18 = 11
        /// miles, about 17.7 km, rounded to 18. A full redraw and fetch follow.
        /// </summary>
        private void OnRadiusChanged(object sender, EventArgs eventArgs)
        {
            var v = ((Slider) sender).Value;
            var r = (int) (_state.MinRadius + v * (_state.MaxRadius - _state.MinRadius));
            _viewModel.Radius = AppSettingsHelper.IsKmOn ? r : (int)Math.Round(UnitOfMeasurementHelper.FromMilesToKm(r));
            SetUpMap();
        }

        /// <summary>
        /// Runs while the slider moves. It only updates the stored radius and the legend; fetching
        /// and redrawing wait for OnRadiusChanged.
        /// </summary>
        private void OnRadiusChanging(object sender, ValueChangedEventArgs args)
        {
            var v = args.NewValue;
            var r = (int) (_state.MinRadius + v * (_state.MaxRadius - _state.MinRadius));
            _viewModel.Radius = AppSettingsHelper.IsKmOn ? r : (int)Math.Round(UnitOfMeasurementHelper.FromMilesToKm(r));
            DistanceLegend.Distance = _viewModel.Radius;
        }

        /// <summary>
        /// Keeps at least one layer on: turning locations off while alarms are off switches alarms
        /// on. The indicators appear or disappear to match before the redraw.
        /// </summary>
        private void OnShowLocationToggled(object sender, ToggledEventArgs args)
        {
            if (ShowAlarmSwitch.IsToggled)
            {
                if (args.Value)
                {
                    AlarmIndicator.Appear();
                    LocIndicator.Appear();
                }
                else
                {
                    LocIndicator.Disappear();
                }
            }
            else
            {
                if (!args.Value)
                {
                    LocIndicator.Disappear();
                    ShowAlarmSwitch.IsToggled = true;
                }
            }

            SetUpMap();
        }

        /// <summary>
        /// Mirrors OnShowLocationToggled: turning alarms off while locations are off switches
        /// locations back on.
        /// </summary>
        private void OnShowAlarmToggled(object sender, ToggledEventArgs args)
        {
            if (ShowLocationSwitch.IsToggled)
            {
                if (args.Value)
                {
                    AlarmIndicator.Appear();
                }
                else
                {
                    AlarmIndicator.Disappear();
                }
            }
            else
            {
                if (!args.Value)
                {
                    LocIndicator.Appear();
                    ShowLocationSwitch.IsToggled = true;
                }
            }

            SetUpMap();
        }

        /// <summary>
        /// Marks the tap handled and opens the detail page for the first _pins entry holding the
        /// tapped pin. A pin not found in _pins does nothing. The navigation call is not awaited.
        /// </summary>
        private void OnPinClicked(object sender, PinClickedEventArgs args)
        {
            args.Handled = true;
            foreach (var w in _pins.Where(w => w.Pin == args.Pin))
            {
                App.NavigationService.NavigateAsync(
                    new LocationsDetailPage(w.Location, _viewModel.OnLocationDeleted));
                return;
            }
        }

        /// <summary>
        /// The inner circle lists NearLocations, with the page type SMALL_RADIUS.
        /// </summary>
        private void OnSmallCircleClicked(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.NavigateAsync(
                    new LocationInColoredAreaPage(_viewModel.NearLocations,
                        LocationInColoredAreaPageType.SMALL_RADIUS));
            });
        }

        /// <summary>
        /// The outer circle lists FarLocations, with the page type BIG_RADIUS.
        /// </summary>
        private void OnBigCircleClicked(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.NavigateAsync(
                    new LocationInColoredAreaPage(_viewModel.FarLocations, LocationInColoredAreaPageType.BIG_RADIUS));
            });
        }

        /// <summary>
        /// The single alarm-mode circle lists WithAlarms, with the page type ALARMS.
        /// </summary>
        private void OnAlarmCircleClicked(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.NavigateAsync(
                    new LocationInColoredAreaPage(_viewModel.WithAlarms, LocationInColoredAreaPageType.ALARMS));
            });
        }

        /// <summary>
        /// MaxRadius is fixed from the unit setting when WState is created: 32 for km, 20 for
        /// miles. MinRadius is 2 in both. The slider maps onto this range, so changing the unit
        /// setting affects only views created afterwards.
        /// </summary>
        private class WState : StatedUiElement
        {
            public readonly int MaxRadius = AppSettingsHelper.IsKmOn ? 32 : 20;
            public readonly int MinRadius = 2;

            private int _radius;
            private string _distanceString;
            private bool _locLblsVisible;
            /// <summary>
            /// Static, so the popup flag is shared by every LocationMap in the process. Once
            /// dismissed, it stays dismissed for views created later.
            /// </summary>
            private static bool _shouldShowPop = true;

            public int Radius
            {
                get => _radius;
                set
                {
                    _radius = value;
                    OnPropertyChanged();
                    // Each Radius change also rebuilds DistanceString. If the translation is
                    // missing, the "{0}" format gives the bare radius and unit text, such as "12"
                    // followed by the unit.
                    DistanceString = String.Format(TranslationHelper.Translate("red_area_radius") ?? "{0}",
                        $"{Radius} {AppSettingsHelper.DistanceUnitOfMeasureText}");
                }
            }

            public string DistanceString
            {
                get => _distanceString;
                set
                {
                    _distanceString = value;
                    OnPropertyChanged();
                }
            }

            public bool LocLblsVisible
            {
                get => _locLblsVisible;
                set
                {
                    _locLblsVisible = value;
                    OnPropertyChanged();
                }
            }

            public bool ShouldShowPop
            {
                get => _shouldShowPop;
                set
                {
                    _shouldShowPop = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Animates the popup height from its current value to 0 over 500 ms. Only when the
        /// animation finishes does it set ShouldShowPop to false.
        /// </summary>
        private void OnPopupOKTapped(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                new Animation(v => PopUp.HeightRequest = v, PopUp.Height, 0).Commit(this,
                    "PopUpDisappearingAnimation", length: 500, easing: Easing.CubicOut,
                    finished: (a, b) => _state.ShouldShowPop = false);
            });
        }
    }
}

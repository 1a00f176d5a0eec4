// Stand-in for Xamarin.Forms.GoogleMaps (not served here): the map view draws nothing and keeps
// what the app gives it (pins, circles, UI settings, the region it moved to, the camera it
// animated to) for the app and tests to read back. SendPinClicked, SendInfoWindowClicked and
// Circle.SendTap raise the events a tap on the map would. Its Geocoder places the addresses of
// addresses.json (no geocoding service is reached here).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public enum BitmapDescriptorType { Default, Bundle }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(BitmapDescriptorType type, string id, Color color = default)
        {
            Type = type;
            Id = id;
            Color = color;
        }

        public BitmapDescriptorType Type { get; }
        public string Id { get; }
        public Color Color { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(Color color) =>
            new BitmapDescriptor(BitmapDescriptorType.Default, "defaultMarker_" + color.ToHex(), color);

        public static BitmapDescriptor FromBundle(string bundleName) =>
            new BitmapDescriptor(BitmapDescriptorType.Bundle, bundleName);
    }

    public class Pin : BindableObject
    {
        public string Label { get; set; }
        public string Address { get; set; }
        public Position Position { get; set; }
        public PinType Type { get; set; }
        public BitmapDescriptor Icon { get; set; }
        public object Tag { get; set; }
    }

    public class Circle : BindableObject
    {
        public Position Center { get; set; }
        public Distance Radius { get; set; }
        public Color FillColor { get; set; } = Color.Blue;
        public Color StrokeColor { get; set; } = Color.Blue;
        public float StrokeWidth { get; set; } = 1f;
        public bool IsClickable { get; set; }
        public object Tag { get; set; }

        public event EventHandler Clicked;

        /// <summary>A tap on the circle, as the map would report it: raised only when IsClickable.</summary>
        public void SendTap()
        {
            if (IsClickable) Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public sealed class UiSettings
    {
        public bool CompassEnabled { get; set; } = true;
        public bool IndoorLevelPickerEnabled { get; set; } = true;
        public bool MapToolbarEnabled { get; set; } = true;
        public bool MyLocationButtonEnabled { get; set; }
        public bool RotateGesturesEnabled { get; set; } = true;
        public bool ScrollGesturesEnabled { get; set; } = true;
        public bool TiltGesturesEnabled { get; set; } = true;
        public bool ZoomControlsEnabled { get; set; } = true;
        public bool ZoomGesturesEnabled { get; set; } = true;
    }

    public class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
        public bool Handled { get; set; }
    }

    public class SelectedPinChangedEventArgs : EventArgs
    {
        public SelectedPinChangedEventArgs(Pin selectedPin)
        {
            SelectedPin = selectedPin;
        }

        public Pin SelectedPin { get; }
    }

    public class InfoWindowClickedEventArgs : EventArgs
    {
        public InfoWindowClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }

    public class Map : View
    {
        public static readonly BindableProperty MyLocationEnabledProperty = BindableProperty.Create(
            nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty SelectedPinProperty = BindableProperty.Create(
            nameof(SelectedPin), typeof(Pin), typeof(Map), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Map)b).SelectedPinChanged?.Invoke(b, new SelectedPinChangedEventArgs((Pin)n)));

        private readonly ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();
        private readonly ObservableCollection<Circle> _circles = new ObservableCollection<Circle>();

        public Map()
        {
            _pins.CollectionChanged += (s, e) =>
            {
                if (SelectedPin != null && !_pins.Contains(SelectedPin)) SelectedPin = null;
            };
        }

        public bool MyLocationEnabled
        {
            get => (bool)GetValue(MyLocationEnabledProperty);
            set => SetValue(MyLocationEnabledProperty, value);
        }

        public Pin SelectedPin
        {
            get => (Pin)GetValue(SelectedPinProperty);
            set => SetValue(SelectedPinProperty, value);
        }

        public IList<Pin> Pins => _pins;
        public IList<Circle> Circles => _circles;
        public UiSettings UiSettings { get; } = new UiSettings();

        /// <summary>The region of the last MoveToRegion.</summary>
        public MapSpan VisibleRegion { get; private set; }

        /// <summary>Where the camera was last moved or animated to.</summary>
        public CameraPosition CameraPosition { get; private set; }

        public event EventHandler<PinClickedEventArgs> PinClicked;
        public event EventHandler<SelectedPinChangedEventArgs> SelectedPinChanged;
        public event EventHandler<InfoWindowClickedEventArgs> InfoWindowClicked;

        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            CameraPosition = new CameraPosition(mapSpan.Center, CameraPosition?.Zoom ?? 0);
        }

        public Task AnimateCamera(CameraUpdate cameraUpdate, TimeSpan? duration = null)
        {
            CameraPosition = cameraUpdate?.CameraPosition ?? throw new ArgumentNullException(nameof(cameraUpdate));
            return Task.CompletedTask;
        }

        /// <summary>A tap on a pin, as the map reports it: raises PinClicked and, unless a handler set
        /// Handled, selects the pin (raising SelectedPinChanged). Returns Handled.</summary>
        public bool SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            if (!args.Handled) SelectedPin = pin;
            return args.Handled;
        }

        /// <summary>A tap on a pin's info window.</summary>
        public void SendInfoWindowClicked(Pin pin) => InfoWindowClicked?.Invoke(this, new InfoWindowClickedEventArgs(pin));
    }

    public sealed class Geocoder
    {
        /// <summary>The addresses of addresses.json with their positions.</summary>
        private static readonly Lazy<List<(string Address, Position Position)>> Known = new Lazy<List<(string, Position)>>(Load);

        /// <summary>The position of the known address the text names, case and spacing aside; none for any other.</summary>
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address) =>
            Task.FromResult<IEnumerable<Position>>(Known.Value.Where(k => Key(k.Address) == Key(address)).Select(k => k.Position).ToList());

        private static string Key(string address) => string.Concat((address ?? "").Where(c => !char.IsWhiteSpace(c))).ToLowerInvariant();

        private static List<(string, Position)> Load()
        {
            using var stream = typeof(Geocoder).Assembly.GetManifestResourceStream("Xamarin.Forms.GoogleMaps.addresses.json");
            using var addresses = JsonDocument.Parse(stream!, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
            return addresses.RootElement.EnumerateArray().Select(a => (a.GetProperty("address").GetString(),
                new Position(a.GetProperty("latitude").GetDouble(), a.GetProperty("longitude").GetDouble()))).ToList();
        }
    }
}

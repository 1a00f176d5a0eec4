using System;
using System.Globalization;
using Telneria.Helpers;

namespace Telneria.ViewModels
{
    /// <summary>
    /// The network status a device reports over BLE: registration, Wi-Fi or cellular, signal
    /// strength and whether its last transmission reached the server.
    /// </summary>
    public class NetworkStatusLiveDiagnosticViewModel : BaseViewModel
    {
        private bool _registeredToNetwork;
        private bool _wifiConnection;
        private double? _signalStrenght;
        private bool _connectedToVebox;
        private string _networkType;

        public bool RegisteredToNetwork
        {
            get => _registeredToNetwork;
            set { SetValue(ref _registeredToNetwork, value); OnPropertyChanged(nameof(RegisteredText)); }
        }

        public bool WifiConnection
        {
            get => _wifiConnection;
            set => SetValue(ref _wifiConnection, value);
        }

        /// <summary>
        /// The signal strength the device reports (RSSI, in dBm), or null when it did not report it.
        /// </summary>
        public double? SignalStrenght
        {
            get => _signalStrenght;
            set
            {
                SetValue(ref _signalStrenght, value);
                OnPropertyChanged(nameof(SignalText));
                OnPropertyChanged(nameof(SignalBars));
            }
        }

        public bool ConnectedToVebox
        {
            get => _connectedToVebox;
            set { SetValue(ref _connectedToVebox, value); OnPropertyChanged(nameof(TransmissionText)); }
        }

        /// <summary>
        /// "Wi-Fi", "2G", "3G", "4G", ... or "UNKNOWN".
        /// </summary>
        public string NetworkType
        {
            get => _networkType;
            set => SetValue(ref _networkType, value);
        }

        public string WidgetTitle => TranslationHelper.Translate("widget_network_status_title");

        public string RegisteredText => TranslationHelper.Translate(RegisteredToNetwork ? "network_registered" : "network_not_registered");

        public string TransmissionText => TranslationHelper.Translate(ConnectedToVebox ? "network_last_transmission_ok" : "network_last_transmission_ko");

        public string SignalText => SignalStrenght == null ? "-" : Math.Round(SignalStrenght.Value).ToString(CultureInfo.InvariantCulture) + " dBm";

        /// <summary>
        /// The signal as 0 to 4 bars: none at -110 dBm or less, four from -60 dBm.
        /// </summary>
        public int SignalBars => SignalStrenght == null ? 0 : (int)Math.Clamp(Math.Ceiling((SignalStrenght.Value + 110) / 12.5), 0, 4);
    }
}

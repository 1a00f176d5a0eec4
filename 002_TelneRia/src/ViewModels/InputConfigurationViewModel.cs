/*
 * Loads the configuration of the page's telemetry device and tells, for each of ten connectors
 * (probes T1-T4, inputs I1-I6), whether any data configuration entry uses it. The constructor
 * starts Load without awaiting it. Until Load sets IsLoading to false, every connector reads as
 * connected and the not-configured menu stays hidden. Load then raises a change for all properties
 * at once, so the bindings recompute from the fetched configuration.
 */
using System.Linq;
using System.Threading.Tasks;
using Telneria.Models.Api.Configuration;
using Telneria.Models.Api.DeviceModels;
using Telneria.Pages.InputConfiguration;
using Telneria.Services.Data.RestApi;

namespace Telneria.ViewModels
{
    /// <summary>
    /// Which connectors of the equipment's telemetry device carry a configured input: the
    /// temperature probes T1-T4 and the inputs I1-I6, read from the device's configuration.
    /// </summary>
    public class InputConfigurationViewModel : BaseViewModel
    {
        private const string PROBE_TYPE = "Probe";

        /// <summary>
        /// The page holds the telemetry device view model, which Device reads again on each access.
        /// </summary>
        private readonly InputConfigurationPage _page;
        private Configuration _configuration;
        private bool _isLoading = true;

        public InputConfigurationViewModel(InputConfigurationPage page)
        {
            _page = page;
            // The constructor returns before the configuration arrives; IsLoading starts true to
            // cover that gap.
            _ = Load();
        }

        private TelemetryDeviceViewModel Device => _page._telemetryDeviceViewModel;

        public TelemetryDeviceCore TelemetryDeviceCore => Device.TelemetryDeviceCore;

        public bool IsDevicePresent => Device.IsDevicePresent;

        public string Logo => Device.Logo;

        /// <summary>The height of the device picture the connectors are drawn on.</summary>
        public double HeightMask => 250;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                SetValue(ref _isLoading, value);
                OnPropertyChanged(nameof(IsLoadingFinish));
                OnPropertyChanged(nameof(ShowNotConfiguredMenu));
            }
        }

        public bool IsLoadingFinish => !IsLoading;

        /// <summary>The device has no input configured yet.</summary>
        public bool ShowNotConfiguredMenu =>
            !IsLoading && (_configuration?.dataConfiguration == null || _configuration.dataConfiguration.Count == 0);

        public bool IsConnectorDisconnectedT1 => IsDisconnected(true, 1);
        public bool IsConnectorDisconnectedT2 => IsDisconnected(true, 2);
        public bool IsConnectorDisconnectedT3 => IsDisconnected(true, 3);
        public bool IsConnectorDisconnectedT4 => IsDisconnected(true, 4);
        public bool IsConnectorDisconnectedI1 => IsDisconnected(false, 1);
        public bool IsConnectorDisconnectedI2 => IsDisconnected(false, 2);
        public bool IsConnectorDisconnectedI3 => IsDisconnected(false, 3);
        public bool IsConnectorDisconnectedI4 => IsDisconnected(false, 4);
        public bool IsConnectorDisconnectedI5 => IsDisconnected(false, 5);
        public bool IsConnectorDisconnectedI6 => IsDisconnected(false, 6);

        /// <summary>
        /// A connector is connected when some entry's data source sits at the position and its type
        /// name equals "Probe" exactly when probe is true. For example, position 2 with typeName
        /// "Probe" marks T2 connected but not I2. Once loading ends, a missing configuration list
        /// makes every connector disconnected.
        /// </summary>
        private bool IsDisconnected(bool probe, int position)
        {
            if (IsLoading)
                return false;

            return _configuration?.dataConfiguration == null || !_configuration.dataConfiguration.Any(c =>
                c.dataSource != null && c.dataSource.position == position &&
                (c.dataSource.typeName == PROBE_TYPE) == probe);
        }

        private async Task Load()
        {
            if (TelemetryDeviceCore != null)
            {
                // When the call yields no response, _configuration stays null, so every connector
                // shows disconnected and the not-configured menu appears.
                var response = await ApiRepository.GetDeviceConfiguration(TelemetryDeviceCore.guid);
                _configuration = response.Response;
            }

            IsLoading = false;
            // A null property name means every property changed, which refreshes the ten connector
            // flags; they have no setters of their own to raise it.
            OnPropertyChanged(null);
        }
    }
}

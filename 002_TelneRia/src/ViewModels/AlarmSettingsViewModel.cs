/*
 * Loads, for one equipment's telemetry device, the alarm types, then the configuration backbone,
 * then the device configuration through ApiRepository, and decides whether to show alarms at once
 * or after a Bluetooth connection. Init and Reload run the same chain; the _reloading flag makes a
 * reload skip the Bluetooth step. The connection path scans and connects on a background task
 * while a repeating main-thread timer polls Connected, and gives up after its third tick. One
 * CancellationTokenSource and one CompositeDisposable tie the scan, timer and status subscription
 * together so Destroy stops them all.
 */
using Bluetooth;
using Telneria.Helpers;
using Telneria.Models;
using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;
using Telneria.Models.Api.DeviceModels;
using Telneria.Pages.Equipment.Settings;
using Telneria.Services.Data.RestApi;
using Telneria.ViewModels.AlarmsConfiguration;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using ConfigurationDataConfiguration = Telneria.Models.Api.Configuration.DataConfiguration;
using Equipment = Telneria.Models.Api.EquipmentModels.Equipment;

namespace Telneria.ViewModels
{
    class AlarmSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// With 5 seconds per tick and 3 tries, the timer gives up at its third tick, about 15
        /// seconds after StartConnection.
        /// </summary>
        private static readonly int CONNECTION_ITERATION_TRY_SECONDS = 5;
        private static readonly int CONNECTION_ITERATION_TRYES = 3;

        private bool _cloudMode;
        private bool _connected;
        private bool _connectingToBluetooth;
        private bool _isError;
        /// <summary>
        /// Starts true so IsSuccess is false before the first load finishes.
        /// </summary>
        private bool _isLoading = true;
        private bool _reloading;
        private bool _showAlarms;

        private string _subtitle = "";

        private readonly CancellationTokenSource DataUpdateTimerCancellation;
        private readonly CompositeDisposable destroyer;
        private readonly AlarmSettings _page;
        public AlarmSettingsViewModel(Equipment equipment, AlarmSettings page)
        {
            Equipment = equipment;
            // Whatever device BleManager already holds; LoadAlarmsConfigurationAsync reuses it if
            // it is still connected.
            BleDevice = BleManager.Instance.ConnectedDevice;
            _page = page;
            Subtitle = string.Format(TranslationHelper.Translate("alarm_selection_subtitle"), equipment.core.BaseDisplayName);

            destroyer = new CompositeDisposable();
            DataUpdateTimerCancellation = new CancellationTokenSource();
            // Adding it to destroyer means Destroy cancels it first and then disposes it with the
            // subscription.
            destroyer.Add(DataUpdateTimerCancellation);

            Init();
        }

        public BleDevice BleDevice { get; private set; }
        public Equipment Equipment { get; }
        /// <summary>
        /// Queries Configuration on each read, so it is only usable after the configuration has
        /// loaded.
        /// </summary>
        public List<ConfigurationDataConfiguration> DataConfigurationsOfEquipment => Configuration.getDataConfigurationsOfEquipment(Equipment.core.guid);
        public Configuration Configuration { get; private set; }
        public ConfigurationBackbone Backbone { get; private set; }
        public SimpleList<AlarmType> AlarmTypes { get; private set; }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                SetValue(ref _isLoading, value);
                // IsSuccess is derived from IsLoading, so its binding must be told when IsLoading
                // changes.
                OnPropertyChanged(nameof(IsSuccess));
                OnPropertyChanged(nameof(IsError));
            }
        }
        public bool IsError
        {
            get => _isError;
            set
            {
                SetValue(ref _isError, value);
            }
        }
        public bool IsSuccess => !IsLoading && !IsError;
        public bool ShowAlarms
        {
            get => _showAlarms; set
            {
                SetValue(ref _showAlarms, value);
            }
        }
        public string Subtitle
        {
            get => _subtitle;
            set => SetValue(ref _subtitle, value);
        }
        public bool ConnectingToBluetooth
        {
            get => _connectingToBluetooth;
            set
            {
                SetValue(ref _connectingToBluetooth, value);

                // Leaving the connecting state, whether by success, cloud mode or the Connected
                // setter, always reveals the alarm list.
                if (!value)
                    ShowAlarms = true;
            }
        }
        public bool Connected
        {
            get => _connected;
            set 
            {
                // Any assignment, true or false, clears ConnectingToBluetooth, which in turn sets
                // ShowAlarms true.
                ConnectingToBluetooth = false;
                SetValue(ref _connected, value);
            }
        }

        async void Init()
        {
            IsLoading = true;
            // A failed alarm-type load still lets the backbone load run; the configuration is
            // requested only after the backbone succeeds.
            await LoadAlarmTypes();
            await LoadBackbone();
        }

        private async Task LoadAlarmTypes()
        {
            var response = await ApiRepository.GetAlarmTypes();
            if (response.Response != null) 
            {
                AlarmTypes = response.Response;
                OnPropertyChanged(nameof(AlarmTypes));
            }
            else
                OnError(response.Error);
        }

        private async Task LoadBackbone()
        {
            var response = await ApiRepository.GetDeviceConfigurationBackbone(Equipment.telemetryDeviceInstallation.device.guid);
            if (response.Response != null)
            {
                Backbone = response.Response;
                OnPropertyChanged(nameof(Backbone));
                await LoadAlarmsConfigurationAsync();
            }
            else
            {
                OnError(response.Error);
            }
        }

        private async Task LoadAlarmsConfigurationAsync()
        {
            var response = await ApiRepository.GetDeviceConfiguration(Equipment.telemetryDeviceInstallation.device.guid);
            if (response.Response != null)
            {
                Configuration = response.Response;
                Configuration.dataConfiguration.Sort();
                OnPropertyChanged(nameof(Configuration));
                // Loading ends before the Bluetooth decision, so the content state shows while
                // connecting.
                IsLoading = false;
                // During a reload, or for a device without Bluetooth, alarms are shown without
                // connecting.
                if (!_reloading && Equipment.telemetryDeviceInstallation.device.hasBluetooth)
                {
                    if (BleDevice != null && BleDevice.IsConnected())
                    {
                        ConnectingToBluetooth = false;
                        Connected = true;
                        // An already-connected device skips scanning entirely.
                        showAlarms();
                        return;
                    }
                    StartConnection();
                }
                else
                {
                    showAlarms();
                }
            }
            else
            {
                OnError(response.Error); 
            }
        }

        internal async void Reload()
        {
            // Overlapping reloads are ignored; the flag stays set until the whole chain has
            // finished.
            if (_reloading)
                return;
            _reloading = true;
            IsLoading = true;
            await LoadAlarmTypes();
            await LoadBackbone();
            _reloading = false;
        }

        public void StartConnection()
        {
            int iterations = 0;
            ConnectingToBluetooth = true;

            // The connect runs unawaited on the thread pool; the timer sees its result only
            // through Connected.
            Task.Run(async () => await ConnectAsync());

            // Returning true repeats the timer, false stops it. Example: connected at 7 seconds,
            // the second tick at 10 seconds sees Connected, shows alarms and stops; still
            // unconnected at 15 seconds, the third tick destroys and offers cloud mode.
            Device.StartTimer(TimeSpan.FromSeconds(CONNECTION_ITERATION_TRY_SECONDS), () =>
            {
                if (DataUpdateTimerCancellation.IsCancellationRequested)
                    return false;
                if (++iterations == CONNECTION_ITERATION_TRYES && !Connected)
                {
                    Destroy();
                    _page.ShowCloudModePopup();
                    return false;
                }
                if (Connected)
                {
                    showAlarms();
                    return false;
                }

                return true;
            });
        }

        public void Destroy()
        {
            // A second call returns early, so Destroy can run from both the timer and the page.
            if (destroyer.IsDisposed)
                return;
            DataUpdateTimerCancellation.Cancel();
            destroyer.Dispose();
        }

        async Task ConnectAsync()
        {
            TelemetryDeviceCore device = Equipment.telemetryDeviceInstallation.device;

            try
            {
                // Any OperationCanceledException from this block is caught and ignored below, so a
                // cancelled scan or connect ends the background task without error.
                BleDevice = await BleManager.Instance.ScanForDevice((uint)device.idDevice, DataUpdateTimerCancellation.Token);

                // Subscribing before Connect lets the first status change be seen; the
                // subscription is disposed with destroyer.
                BleDevice.ConnectionHandler.Subscribe((cStatus) =>
                {
                    // Status changes are marshalled to the main thread because they set bound
                    // properties and call RenderAlarms on the page.
                    Device.InvokeOnMainThreadAsync(async () =>
                    {
                        if (cStatus.IsConnected())
                        {
                            Connected = true;
                            showAlarms();
                        }
                        else
                        {
                            // Only a true-to-false transition is applied, so repeated disconnect
                            // events do not assign the property again.
                            if (Connected)
                                Connected = false;
                        }
                    });
                }).DisposeWith(destroyer);
                await BleDevice.Connect();
            }
            catch (OperationCanceledException)
            {

            }
        }

        public void CloudMode()
        {
            // Falls back to showing alarms without any Bluetooth connection.
            ConnectingToBluetooth = false;
            _cloudMode = true;
            showAlarms();
        }
        

        /// <summary>
        /// Can run more than once per connection, from the timer and from the status subscription.
        /// </summary>
        private void showAlarms()
        {
            ShowAlarms = true;
            _page.RenderAlarms();
        }

        private void OnError(Services.Data.RestApi.network.ApiError error)
        {
        }
    }
}

/*
 * Lets the user pick or detect the thermostat model attached to a device during association and,
 * for configurable firmware, uploads that model's configuration over Bluetooth. The constructor
 * picks the path. Configurability-v2 firmware loads the model list and preselects the first model.
 * Other firmware waits for the BLE connection, then polls the connected device's slaves until a
 * thermostat matches by manufacturer and model code. SetResult stores the chosen model on the
 * server against the equipment guid. SaveThermostat reconnects, downloads the config file, writes
 * it to app storage, uploads it and then calls SetResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Bluetooth;
using Bluetooth.dataModel;
using Bluetooth.dataModel.Slave;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.FirmwareUpdate;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Bluetooth.dataModel.Slave.Device;


namespace Telneria.ViewModels.AssociationProcess
{
    public class ThermostatStepViewModel : BaseViewModel, IResultHandler<ThermostatModel>
    {
        private ThermostatModel _thermostatModel;
        private List<ThermostatModel> _thermostats = new List<ThermostatModel>();
        /// <summary>
        /// An empty string means no error; HasError is derived from it.
        /// </summary>
        private string _error = string.Empty;
        private string _thermostatDescription =
            TranslationHelper.Translate("fragment_thermostat_task_thermostat_wait_for_thermostat");

        /// <summary>
        /// Connection-state subscription that is disposed inside its own callback once connected,
        /// so the handler acts on the first connection only.
        /// </summary>
        private IDisposable _connObservable;
        /// <summary>
        /// Token source for the running poll loop or upload; both assign it, and Clear cancels it
        /// and sets it to null.
        /// </summary>
        private CancellationTokenSource _cts;
        private bool _refreshing;

        public ThermostatStepViewModel(AssociationProcessViewModel process)
        {
            Process = process;
            SaveCommand = new Command(SaveThermostat);
            // LoadThermostats runs on a background task that is not awaited, so the constructor
            // returns at once.
            if (process.DeviceStepViewModel.Device.Core.firmware.IsConfigurabilityVersionV2())
            {
                IsThermostatConfigurable = true;
                Task.Run(async () => await LoadThermostats());
            }
            else
            {
                GetConnectionAndReadThermostat();
            }
        }

        public static new string TAG { get; } = "ThermostatStepViewModel";

        public Command SaveCommand { get; set; }
        public AssociationProcessViewModel Process { get; set; }

        public bool HasThermostat => ThermostatModel != null;

        public ThermostatModel ThermostatModel
        {
            get => _thermostatModel;
            set
            {
                SetValue(ref _thermostatModel, value);
                if (value != null)
                {
                    ThermostatDescription =
                        TranslationHelper.Translate("fragment_thermostat_task_thermostat_found");
                }

                OnPropertyChanged(nameof(HasThermostat));
                OnPropertyChanged(nameof(IsSaveButtonVisible));
            }
        }

        public string ThermostatDescription
        {
            get => _thermostatDescription;
            set => SetValue(ref _thermostatDescription, value);
        }

        public bool HasError => !string.IsNullOrEmpty(_error);

        public string Error
        {
            get => _error;
            set
            {
                SetValue(ref _error, value);
                OnPropertyChanged(nameof(HasError));
            }
        }

        public bool IsRefreshing
        {
            get => _refreshing;
            set
            {
                SetValue(ref _refreshing, value);
                OnPropertyChanged(nameof(IsSaveButtonVisible));
            }
        }

        public bool IsSaveButtonVisible
        {
            // True when a model is selected and nothing is loading, or whenever the backing flag
            // is true. For example, with a null model but the flag set, the button still shows.
            get => ThermostatModel != null && !IsRefreshing || _isSaveButtonVisible;
            set => SetValue(ref _isSaveButtonVisible, value);
        }

        private bool _isSaveButtonVisible;

        public List<ThermostatModel> Thermostats
        {
            get => _thermostats;
            set => SetValue(ref _thermostats, value);
        }

        public bool IsThermostatConfigurable { get; set; }

        public ThermostatModel GetResult()
        {
            return ThermostatModel;
        }

        public async Task SetResult(ThermostatModel result = null)
        {
            // Assigning the property first updates the description and button visibility. The
            // server call happens only for a non-null model, and only configurable devices advance
            // here.
            ThermostatModel = result;

            if (result != null)
            {
                await ApiRepository.PutThermostatModel(Process.EquipmentStepViewModel.GetResult().guid,
                    new ThermostatSetup(DateUtils.ToIso8601Zoned(DateTime.Now), ThermostatModel.guid));
            }

            if (IsThermostatConfigurable)
            {
                await Process.Next(TAG);
            }

            IsRefreshing = false;
        }

        public void Clear()
        {
            // Any exception, including one from a source that is null, is caught and ignored, so
            // Clear can be called at any point.
            try
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }
            catch (Exception e)
            {
            }
        }

        private void GetConnectionAndReadThermostat()
        {
            // The handler is subscribed before Connect is called so the connected event is not
            // missed.
            _connObservable = Process.ConnectionStepViewModel.bleDevice.ConnectionHandler.Subscribe(o =>
            {
                if (o.IsConnected())
                {
                    _connObservable.Dispose();
                    StartReadingThermostat();
                }
            });
            Process.ConnectionStepViewModel.bleDevice.Connect();
        }

        private async void StartReadingThermostat()
        {
            // The model list must be loaded first because GetThermostat searches Thermostats.
            await LoadThermostats();
            try
            {
                _cts = new CancellationTokenSource();
                var token = _cts.Token;
                var cycles = 0;
                // Each pass asks the connected device for its slaves. The loop ends on a match, on
                // cancellation, or when an exception leaves it.
                while (!token.IsCancellationRequested)
                {
                    var instance = BleManager.Instance;
                    var device = await instance.ConnectedDevice.CheckSlaves(token);

                    var thermostatSearch = device.GetThermostat();
                    if (thermostatSearch is Thermostat slave)
                    {
                        var thermostatModel = GetThermostat(slave.Model, slave.Manufacturer);
                        token.ThrowIfCancellationRequested();
                        if (thermostatModel != null)
                        {
                            await SetResult(thermostatModel);
                            return;
                        }

                        // A thermostat was reported but matches no known model, so after three
                        // seconds the user is allowed to save by hand.
                        await Task.Delay(
                            3 * 1000,
                            token);
                        IsSaveButtonVisible = true;
                    }

                    // The counter is checked before it is incremented, so the button appears from
                    // the fourth pass on (cycles = 3) even if no thermostat was reported.
                    if (cycles > 2)
                    {
                        IsSaveButtonVisible = true;
                    }
                    await Task.Delay(
                        2 * 1000,
                        token);
                    cycles++;
                }
            }
            catch (Exception e)
            {
                // Cancellation from Clear arrives here as an exception from Delay or
                // ThrowIfCancellationRequested, and any failure falls back to manual saving.
                IsSaveButtonVisible = true;
            }
        }

        private async Task LoadThermostats()
        {
            IsRefreshing = true;
            var apiResponse = await ApiRepository.GetThermostatModels(IsThermostatConfigurable);
            // On an API error the list stays unchanged and only the refreshing flag is cleared.
            if (apiResponse.Error == null)
            {
                var modelsList = apiResponse.Response.list;
                // Sorted by name and then by manufacturer code compared as text, so "10" orders
                // before "9".
                modelsList.Sort((x, y) => string.Compare(x.name, y.name, StringComparison.Ordinal));
                modelsList.Sort((x, y) =>
                    string.Compare(x.manufacturerCode.ToString(), y.manufacturerCode.ToString(),
                        StringComparison.Ordinal));
                Thermostats = modelsList;
                // An empty list skips the step entirely; for configurable firmware the first model
                // after sorting is preselected.
                if (Thermostats.Count > 0)
                {
                    if (IsThermostatConfigurable)
                    {
                        ThermostatModel = Thermostats[0];
                    }
                }
                else
                {
                    await Process.Next(TAG);
                }
            }

            IsRefreshing = false;
        }

        /// <summary>
        /// An exact manufacturer-and-model match wins. Otherwise the last entry with that
        /// manufacturer and no model code is returned. For example, manufacturer 5, model 12: (5,
        /// null) is kept as a fallback, and (5, 12) is returned if it appears.
        /// </summary>
        private ThermostatModel GetThermostat(int model, int manufacturer)
        {
            ThermostatModel thermostatWithManufacturerTheSame = null;
            foreach (var thermostatModel in Thermostats)
            {
                if (thermostatModel.manufacturerCode == manufacturer && thermostatModel.manufacturerModelCode == null)
                {
                    thermostatWithManufacturerTheSame = thermostatModel;
                    continue;
                }

                if (thermostatModel.manufacturerModelCode == model &&
                    thermostatModel.manufacturerCode == manufacturer)
                {
                    return thermostatModel;
                }
            }

            return thermostatWithManufacturerTheSame;
        }

        private async void SaveThermostat()
        {
            // Only configurable devices with a chosen model upload a configuration; any other case
            // simply advances.
            if (IsThermostatConfigurable && ThermostatModel != null)
            {
                IsRefreshing = true;
                // Hidden while reconnecting and uploading, and shown again only if the upload
                // fails.
                IsSaveButtonVisible = false;
                _connObservable = Process.ConnectionStepViewModel.bleDevice.ConnectionHandler.Subscribe(async o =>
                {
                    if (!o.IsConnected()) return;
                    _connObservable.Dispose();
                    // On success the error is cleared and SetResult saves the model and advances;
                    // on failure the button comes back for a retry.
                    if (await StartUploadingConfiguration())
                    {
                        Error = null;
                        await SetResult(ThermostatModel);
                    }
                    else
                    {
                        IsRefreshing = false;
                        IsSaveButtonVisible = true;
                    }
                });
                await Process.ConnectionStepViewModel.bleDevice.Connect();
            }
            else
            {
                await Process.Next(TAG);
                IsRefreshing = false;
            }
        }

        private async Task<bool> StartUploadingConfiguration()
        {
            var headersReader = new HeadersReader();
            // HeadersReader collects the response headers, from which the transfer's signature and
            // hash type are later read.
            var apiResponse = await ApiRepository.GetThermostatConfigMedia(
                Process.DeviceStepViewModel.Device.Core.guid,
                ThermostatModel.guid, headersReader);

            if (apiResponse.Response != null)
            {
                // The bytes are written to a fixed file in app data, replacing any earlier config,
                // and the upload reads from that file.
                var path = Path.Combine(FileSystem.AppDataDirectory, FileHelper.THERMOSTAT_CONFIG_FILE_NAME);
                FileHelper.GetInstance().WriteBytes(path, apiResponse.Response);
                try
                {
                    await UploadConfigurationFile(new FileInfo(path), headersReader);
                    return true;
                }
                catch (Exception e)
                {
                    // Upload failures set a visible error, while a missing download returns false
                    // without one.
                    Error = "Configuration upload failed";
                    return false;
                }
            }

            return false;
        }

        private async Task UploadConfigurationFile(FileInfo fileInfo, HeadersReader headersReader)
        {
            var progress = new Progress<int>();
            // A new token source replaces the field so that Clear can cancel this upload.
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            var fileTransfer = new FileTransfer(fileInfo, FirmwareUpdateManager.GetSignatureHashType(headersReader),
                FirmwareUpdateManager.GetSignature(headersReader));
            await Process.ConnectionStepViewModel.bleDevice.Upload(
                FileTransfer.UploadType.THERMOSTAT_CONFIG, fileTransfer, progress, token);
        }
    }
}

/*
 * Drives the live page for one piece of equipment. It fetches the equipment's telemetry device
 * from the REST API. When that device has Bluetooth, it loads HACCP thresholds, alarm types and
 * the diagnostic layout, then finds and connects to the device over BLE. On each connection,
 * unless KeepConnection was called, the firmware update flow runs first. When that flow calls its
 * end action, one read runs at once and then another every ten seconds, feeding diagnostics,
 * network info and alarms into per-widget view models that the LivePageBuilder renders. Destroy
 * cancels and replaces the shared token source, and disposes the BLE subscriptions held in
 * destroyer. reload tears down before loading another equipment.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Bluetooth;
using Bluetooth.dataModel;
using Plugin.Settings;
using Telneria.Helpers;
using Telneria.Helpers.Observables;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.Haccp;
using Telneria.Pages.Equipment.Widget;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.FirmwareUpdate;
using Rg.Plugins.Popup.Extensions;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using Telneria.Services.Permissions;
using Telneria.Services;
using Xamarin.Forms;


namespace Telneria.ViewModels
{
    public class EquipmentLiveViewModel : BaseViewModel
    {

        /// <summary>
        /// Used for the equipment and HACCP API calls, and to keep only the configurable data
        /// entries that target this equipment. reload replaces it.
        /// </summary>
        private String EquipmentGuid;
        private Telneria.Models.Api.EquipmentModels.Equipment _equipment;

        /// <summary>
        /// Flat list of every diagnostic view model updated from a BLE read. Temperatures,
        /// DoorStatuses and Statuses hold the same objects grouped by widget. Signal power is never
        /// added here because it is fed from network info instead.
        /// </summary>
        private ObservableCollection<LiveDiagnosticViewModel> DiagnosticViewModels = new ObservableCollection<LiveDiagnosticViewModel>();
        private ObservableCollection<LiveDiagnosticViewModel> temperatures = new ObservableCollection<LiveDiagnosticViewModel>();

        /// <summary>
        /// Null until a configuration with a signal-power type or the first network info creates
        /// it. Both configuration loaders reset it to null before rebuilding.
        /// </summary>
        private NetworkStatusLiveDiagnosticViewModel signalPower;
        private ObservableCollection<LiveDiagnosticViewModel> doorStatuses = new ObservableCollection<LiveDiagnosticViewModel>();
        private ObservableCollection<LiveDiagnosticViewModel> statuses = new ObservableCollection<LiveDiagnosticViewModel>();

        
        /// <summary>
        /// Set by LoadTelemetryDevice from the equipment response. StartFirmwareUpdate and
        /// LoadLiveData read it, so they only run after it is set.
        /// </summary>
        private TelemetryDeviceCore _telemetryDeviceCore = null;

        /// <summary>
        /// True while a polling timer runs, so LoadBleDataRecurrently cannot start a second one.
        /// The timer clears it when it stops, and Initialize clears it too.
        /// </summary>
        bool loadingDataStarted = false;
        /// <summary>
        /// Set by Destroy and checked by the polling timer to stop itself. LoadLiveData clears it
        /// before connecting.
        /// </summary>
        bool stopConnection = false;
        public bool IsIsForceLogUpdateLoading { get => _isIsForceLogUpdateLoading; set => SetValue(ref _isIsForceLogUpdateLoading, value); }
        public bool IsForceLogUpdateWidgetVisible { get => _isForceLogUpdateWidgetVisible; set => SetValue(ref _isForceLogUpdateWidgetVisible, value); }

        private AlarmsLiveViewModel alarmsLiveViewModel;
        public string GenericSearchingForText { get => _genericSearchingForText; set => SetValue(ref _genericSearchingForText, value); }
        public bool IsFirmwareUpdateWidgetVisible { get => _isFirmwareUpdateWidgetVisible; set => SetValue(ref _isFirmwareUpdateWidgetVisible, value); }
        public bool IsFirmwareUploadIndicatorVisible { get => _isFirmwareUploadIndicatorVisible ; set => SetValue(ref _isFirmwareUploadIndicatorVisible, value); }
        public string FirmwareUploadText { get => _firmwareUploadText; set => SetValue(ref _firmwareUploadText, value); }
        public bool IsProgressBarVisible { get => _isProgressBarVisible; set => SetValue(ref _isProgressBarVisible, value); }
        public double ProgressBarValue { get => _progressBarValue; set => SetValue(ref _progressBarValue, value); }
        public bool IsFirmwareUploadLayoutVisibile { get => _isFirmwareUploadLayoutVisibile; set => SetValue(ref _isFirmwareUploadLayoutVisibile, value); }
        public LivePageBuilder PageBuilder { get => _pageBuilder; set => SetValue(ref _pageBuilder, value); }

        /// <summary>
        /// Cancelled and replaced on every Destroy. Its token cancels the device scan, the BLE
        /// reads and the polling timer, and it is also held in destroyer.
        /// </summary>
        private CancellationTokenSource DataUpdateTimerCancellation;

        /// <summary>
        /// Keyed by alarm type guid. It is kept across reloads, because LoadAlarmTypes returns
        /// early once it holds anything.
        /// </summary>
        private Dictionary<String, AlarmType> alarmTypes = new Dictionary<String, AlarmType>();
        /// <summary>
        /// Keyed by BLE alarm code and rebuilt for each equipment: reload clears it, and the
        /// configurable loader clears and refills it.
        /// </summary>
        private Dictionary<String, DiagnosticDataConfigurationAlarm> alarmConfig = new Dictionary<String, DiagnosticDataConfigurationAlarm>();

        /// <summary>
        /// Replaced by LoadHaccpConfigurations. Its list may be null, which GetHaccpThresholds
        /// treats as having no thresholds.
        /// </summary>
        private SimpleList<JSONHaccpConfiguration> _haccpConfigurations = new SimpleList<JSONHaccpConfiguration>();


        private LivePageBuilder _pageBuilder;
        private bool _connected = false;
        private bool _dataLoaded = false;
        /// <summary>
        /// Makes the switch to tab 1 happen only after the first successful read. Nothing here
        /// resets it, so a reload does not switch tabs again.
        /// </summary>
        private bool _autoSwiped = false;


        /// <summary>
        /// Sets up state only, and nothing is loaded until Initialize runs, which needs PageBuilder
        /// set first.
        /// </summary>
        public EquipmentLiveViewModel(Telneria.Models.Api.EquipmentModels.Equipment e, Callback<int> goToTab)
        {
            EquipmentGuid = e.core.guid;
            GenericSearchingForText = string.Format(TranslationHelper.Translate("generic_searching_for"), e.core.BaseDisplayName);

            _goToTab = goToTab;
            _keepConnection = false;
            _equipment = e;
            DataUpdateTimerCancellation = new CancellationTokenSource();
            destroyer = new CompositeDisposable();

            // Adds the cancellation to destroy logic for continuos stop connection updates.
            destroyer.Add(DataUpdateTimerCancellation);
            this.stopConnection = false;
        }

        public ObservableCollection<LiveDiagnosticViewModel> Temperatures { get => temperatures; set => SetValue(ref temperatures, value); }
        public ObservableCollection<LiveDiagnosticViewModel> Statuses { get => statuses; set => SetValue(ref statuses, value); }

        /// <summary>
        /// Destroy only posts its work to the main thread, and LoadTelemetryDevice reads the token
        /// on the main thread after it. alarmConfig is cleared so LoadDeviceAlarmTypes, which skips
        /// when the dictionary is not empty, fetches codes for the new device.
        /// </summary>
        internal void reload(Telneria.Models.Api.EquipmentModels.Equipment equipment)
        {
            Destroy();
            alarmConfig.Clear();
            _goToTab.Invoke(0);
            EquipmentGuid = equipment.core.guid;
            _equipment = equipment;
            Initialize();
        }

        public ObservableCollection<LiveDiagnosticViewModel> DoorStatuses { get => doorStatuses; set => SetValue(ref doorStatuses, value); }

        public NetworkStatusLiveDiagnosticViewModel SignalPower { get => signalPower; set => SetValue(ref signalPower, value); }


        public AlarmsLiveViewModel AlarmsLiveViewModel { get => alarmsLiveViewModel; set => SetValue(ref alarmsLiveViewModel, value); }

        /// <summary>
        /// ShowLiveData is computed from this property, so both setters also raise its change.
        /// </summary>
        public bool Connected { get => _connected; set
            {
                SetValue(ref _connected, value);
                OnPropertyChanged(nameof(ShowLiveData));
            } 
        }
        public bool DataLoaded { get => _dataLoaded; set
            {
                SetValue(ref _dataLoaded, value);
                OnPropertyChanged(nameof(ShowLiveData));
            }
        }

        /// <summary>
        /// Live data is shown only when all three hold: the equipment has a telemetry device, BLE
        /// is connected, and at least one diagnostics read succeeded.
        /// </summary>
        public bool ShowLiveData { get => _equipment.HasTelemetryDevice() && Connected && DataLoaded; }


        /// <summary>
        /// PageBuilder must be set before this runs. Clearing DataLoaded makes the first read
        /// render the widget groups again, and clearing loadingDataStarted lets polling start anew.
        /// Clearing _keepConnection makes the next connection run the firmware flow.
        /// </summary>
        public void Initialize()
        {
            PageBuilder.RenderUpdateFirmware();
            DataLoaded = false;
            loadingDataStarted = false;
            _keepConnection = false;
            LoadTelemetryDevice();
        }

        /// <summary>
        /// Non-null while a firmware update runs. It is set back to null when the update succeeds
        /// or fails, or before a forced restart.
        /// </summary>
        public Observable<UploadNotification> updateOb;
        private bool _isProgressBarVisible;
        private double _progressBarValue;
        private bool _isFirmwareUploadLayoutVisibile ;
        private bool _isFirmwareUpdateWidgetVisible;
        private string _genericSearchingForText;
        private bool _isForceLogUpdateWidgetVisible;
        private bool _isIsForceLogUpdateLoading;

        public async void StartFirmwareUpdate(bool forceFirmwareUpddate = false, bool forceLogUpdate = false)
        {
            // Only one update runs at a time: a call while one is running is ignored, unless it
            // asks for a log update.
            if (updateOb != null && !forceLogUpdate)
            {
                return;
            }

            // Ends the firmware phase with one immediate read followed by the ten-second polling.
            // Every branch below reaches this, except an update that is still running.
            Action onEnd = () =>
            {
                LoadBleData();
                LoadBleDataRecurrently();
            };

            // Starts the update manager when the status flag is not KO or either force flag is
            // set. With KO and no force, the first call shows the widget and goes straight to
            // data. A later call while the widget is visible reruns this method with force set.
            // `|` evaluates all three operands, with the same result as `||` for these bools.
            if (!_telemetryDeviceCore.IsControlFirmwareStatusKO | forceFirmwareUpddate | forceLogUpdate)
            {
                IsFirmwareUpdateWidgetVisible = false;
                // True once the FirmwareUpdateDialog popup has been pushed, so the success and
                // error branches know to pop it. Each update gets its own copy, captured by its
                // subscription.
                bool hasToRemoveModel = false;
                updateOb = FirmwareUpdateManager.Start(_telemetryDeviceCore, forceLogUpdate);
                updateOb.Subscribe(async (upn) =>
                {
                    // On success the dialog is closed and the observable released, so a later
                    // update can start, and then data loading begins. A failure to pop the popup
                    // is ignored, so loading still starts.
                    if (upn.IsSuccess())
                    {
                        SetFirmwareUpdateUI(false, false, TranslationHelper.Translate("fragment_firmware_update_success_title_text"));
                        if (hasToRemoveModel)
                        {
                            try
                            {
                                await App.NavigationService.GetCurrentNavigationPage().Navigation.PopAllPopupAsync();
                            }
                            catch (Exception) { }
                        }
                        updateOb = null;
                        onEnd();
                    }

                    if (upn.IsInit() || upn.IsSearchingDevice())
                    {
                        SetFirmwareUpdateUI(true, false, TranslationHelper.Translate("fragment_firmware_update_process_description_update_text"));
                    }
                    else if (upn.IsCheckFirmware() || upn.IsUploadNotification())
                    {
                        SetFirmwareUpdateUI(true, false, TranslationHelper.Translate("fragment_firmware_update_loading_title_text"));
                    }
                    else if (upn.IsDownloadFirmware())
                    {
                        // The dialog is pushed only on the first download notification of this
                        // update.
                        if (!hasToRemoveModel)
                        {
                            hasToRemoveModel = true;
                            try
                            {
                                await App.NavigationService.GetCurrentNavigationPage().Navigation.PushPopupAsync(new FirmwareUpdateDialog(this));
                            }
                            catch (Exception) { }
                        }
                        SetFirmwareUpdateUI(true, false, TranslationHelper.Translate("fragment_firmware_update_loading_title_text"));
                    }
                    else if (upn.IsUploading())
                    {
                        // The progress bar is shown only when a percent is known. For example,
                        // uploadPercent 42 appends " 42%" to the text and sets ProgressBarValue to
                        // 0.42, since the bar takes 0 to 1.
                        SetFirmwareUpdateUI(true, upn.uploadPercent.HasValue, TranslationHelper.Translate("fragment_firmware_update_process_description_update_text") + (upn.uploadPercent.HasValue ? " " + upn.uploadPercent.ToString() + "%" : ""));

                        if (upn.uploadPercent.HasValue)
                        {
                            ProgressBarValue = upn.uploadPercent.Value / 100.0;
                        }
                    }
                    else if (upn.IsInstalling())
                    {
                        String text = TranslationHelper.Translate("fragment_firmware_update_process_description_install_text");

                        // Appends the remaining time as minutes : seconds, padding the seconds to
                        // two digits. For example, 125 gives "2 : 05" (125/60 = 2, 125%60 = 5) and
                        // 70 gives "1 : 10".
                        if(upn.installationSecondsRemain.HasValue)
                            text += "\n" + upn.installationSecondsRemain / 60 + " : " + (upn.installationSecondsRemain % 60 < 10 ? "0" + upn.installationSecondsRemain % 60: "" + upn.installationSecondsRemain % 60);

                        SetFirmwareUpdateUI(true, false, text);
                    }
                    else if (upn.IsIntermediateError())
                    {
                        SetFirmwareUpdateUI(true, false, TranslationHelper.Translate("fragment_firmware_update_process_description_wait_connection_text"));
                    }
                    else if (upn.IsError())
                    {
                        // On error the widget is shown again, the dialog is closed and the
                        // observable released. Data loading still begins, so live values are read
                        // even after a failed update.
                        SetFirmwareUpdateUI(true, false, TranslationHelper.Translate("fragment_firmware_update_process_description_wait_connection_text"));
                        IsFirmwareUpdateWidgetVisible = true;

                        if (hasToRemoveModel)
                        {
                            try
                            {
                                await App.NavigationService.GetCurrentNavigationPage().Navigation.PopAllPopupAsync();
                            }
                            catch (Exception) { }
                        }
                        updateOb = null;
                        onEnd();
                    } else if (upn.IsLogError() || upn.IsLogSuccess())
                    {
                        // The log widget stays visible only after a log error, and both outcomes
                        // stop the log spinner.
                        IsForceLogUpdateWidgetVisible = upn.IsLogError();
                        IsIsForceLogUpdateLoading = false;
                    }
                });
                // Initial state while the manager starts: spinner on, progress bar off, upload
                // layout shown.
                IsFirmwareUploadIndicatorVisible = true;
                IsProgressBarVisible = false;
                IsFirmwareUploadLayoutVisibile  = true;
            }
            else if(IsFirmwareUpdateWidgetVisible)
            {
                // Status KO, not forced, widget already visible: hide the widget and rerun with
                // force, which takes the first branch.
                IsFirmwareUpdateWidgetVisible = false;
                updateOb = null;
                StartFirmwareUpdate(true);
            } else
            {
                // Status KO with no force and no widget yet: show the widget and read data without
                // updating.
                IsFirmwareUpdateWidgetVisible = true;
                onEnd();
            }
        }

        /// <summary>
        /// Each notification sets the spinner, the progress bar and the text together.
        /// </summary>
        public void SetFirmwareUpdateUI(bool isFirmwareUploadIndicatorVisible, bool isProgressBarVisible, string text)
        {
            IsFirmwareUploadIndicatorVisible = isFirmwareUploadIndicatorVisible;
            IsProgressBarVisible = isProgressBarVisible;
            FirmwareUploadText = text;
        }

        private bool _isFirmwareUploadIndicatorVisible = true;
        private string _firmwareUploadText = TranslationHelper.Translate("fragment_firmware_update_process_description_update_text");
        private CompositeDisposable destroyer;
        private Callback<int> _goToTab;
        private bool _keepConnection;

        /// <summary>
        /// Makes the next Destroy keep the BLE link and its subscriptions. It also stops a
        /// reconnection from rerunning the firmware flow. Initialize clears it.
        /// </summary>
        internal void KeepConnection()
        {
            this._keepConnection = true;
        }

        /// <summary>
        /// Nothing loads when the response, the installation or the device is missing, or when the
        /// device has no Bluetooth. HACCP configurations are loaded first because LoadLiveData
        /// builds the temperature view models with their thresholds.
        /// </summary>
        private async void LoadTelemetryDevice()
        {
            // Taken on the main thread after the Destroy a reload posts before it: a Destroy while
            // the device is still loading cancels this load.
            var token = await Device.InvokeOnMainThreadAsync(() => DataUpdateTimerCancellation.Token);
            var response = await ApiRepository.GetEquipment(EquipmentGuid);

            if (response.Response != null)
            {

                var telemetryDeviceInstallation = response.Response.telemetryDeviceInstallation;

                if (telemetryDeviceInstallation != null)
                {

                    _telemetryDeviceCore = telemetryDeviceInstallation.device;

                    if (_telemetryDeviceCore != null && _telemetryDeviceCore.hasBluetooth)
                    {

                        await LoadHaccpConfigurations();

                        await LoadAlarmTypes();

                        await LoadLiveData(token);

                    }
                }
            }
        }
        /// <summary>
        /// Fetched once per view model. When guids repeat in the response, the first entry is kept.
        /// </summary>
        private async Task LoadAlarmTypes()
        {

            if (alarmTypes.Count > 0)
            {
                return;
            }

            var response = await ApiRepository.GetAlarmTypes();

            if (response.Response != null)
            {

                var alarmTypes = response.Response;

                for (int i = 0; i < alarmTypes.list.Count; i++)
                {
                    AlarmType at = alarmTypes.list[i];

                    if (!this.alarmTypes.ContainsKey(at.guid))
                    {
                        this.alarmTypes.Add(at.guid, at);
                    }
                }
            }

            else
            {
                OnError(response.Error);
            }
        }

        /// <summary>
        /// The configuration is loaded before connecting, so the view models exist before the first
        /// read. Configurable models take their alarm codes from the configuration, and other
        /// models from LoadDeviceAlarmTypes.
        /// </summary>
        private async Task LoadLiveData(CancellationToken token)
        {
            if (_telemetryDeviceCore.model.configurable)
            {
                await LoadDiagnosticConfigurationAsync();
            }
            else
            {
                await LoadDiagnosticConfigurationOldAsync();
            }

            if (_telemetryDeviceCore != null && _telemetryDeviceCore.hasBluetooth)
            {
                TelemetryDeviceCore device = _telemetryDeviceCore;

                if (!device.model.configurable)
                {
                    await LoadDeviceAlarmTypes(device.guid);
                }

                try
                {
                    // A device kept from an earlier load is dropped when it is not this one.
                    if (this.bleDevice != null && this.bleDevice.IdDevice != device.idDevice)
                    {
                        this.bleDevice = null;
                    }
                    this.stopConnection = false;
                    // A connection the BLE manager already holds to this device is reused without
                    // scanning. A connection to another device is closed first.
                    BleDevice currentConnectedDevice = BleManager.Instance.ConnectedDevice;
                    if (currentConnectedDevice != null)
                    {
                        if (currentConnectedDevice.IdDevice != device.idDevice)
                        {
                            await currentConnectedDevice.Disconnect();
                        }
                        else
                        {
                            this.bleDevice = currentConnectedDevice;
                        }
                    }
                    if (this.bleDevice == null)
                    {
                        this.bleDevice = await BleManager.Instance.ScanForDevice((uint)device.idDevice, token);
                    }

                    // If Destroy cancelled the token during the scan, this throws and the catch
                    // below ends the load without connecting.
                    token.ThrowIfCancellationRequested();

                    // The subscription goes into destroyer, so a full Destroy disposes it. On
                    // connection, unless KeepConnection was called, the log widget is rendered and
                    // the firmware flow starts, which ends in data loading. A disconnect only
                    // clears Connected, and a running poll keeps calling LoadBleData.
                    this.bleDevice.ConnectionHandler.Subscribe(cStatus =>
                    {
                        if (cStatus.IsConnected())
                        {

                            if (!this._keepConnection)
                            {
                                _pageBuilder.RenderUpdateLog(this._telemetryDeviceCore);
                                this.StartFirmwareUpdate();
                            }
                        }
                        else
                        {
                            this.Connected = false;
                        }
                    })
                    .DisposeWith(destroyer);

                    await this.bleDevice.Connect();

                }
                catch (OperationCanceledException e) { }
            }
        }

        /// <summary>
        /// Used only for non-configurable models. It skips the fetch when alarmConfig already holds
        /// codes, which reload clears. Each entry is converted and keyed by its BLE code, and
        /// Dictionary.Add throws if two entries share a code.
        /// </summary>
        private async Task LoadDeviceAlarmTypes(String telemetryDeviceGuid)
        {
            if (alarmConfig.Count > 0)
            {
                return;
            }
            var response = await ApiRepository.GetDeviceAlarmTypes(telemetryDeviceGuid);

            if (response.Response != null)
            {
                for (int i = 0; i < response.Response.list.Count; i++)
                {
                    DiagnosticDataConfigurationAlarm at = response.Response.list[i].toDiagnosticDataConfigurationAlarm();
                    alarmConfig.Add(at.alarm.bleCode, at);
                }
            }
            else
            {
                OnError(response.Error);
            }
        }

        /// <summary>
        /// With KeepConnection set, only the polling token is cancelled, and the BLE connection and
        /// its subscriptions stay alive. Otherwise the device is disconnected, all subscriptions
        /// are disposed, and a fresh destroyer is created. Either way a fresh token is created so
        /// Initialize can run again.
        /// </summary>
        public void Destroy()
        {
            // The work is posted to the main thread and not awaited, so Destroy returns before it
            // runs. Any exception inside is caught and dropped.
            Device.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    this.stopConnection = true;
                    if (this._keepConnection)
                    {

                        // With a kept connection only the token source is replaced. The destroyer,
                        // and the connection subscription it holds, stay in place.
                        DataUpdateTimerCancellation.Cancel();
                        DataUpdateTimerCancellation.Dispose();

                        destroyer.Remove(DataUpdateTimerCancellation);
                    } else { 

                        if (bleDevice != null)
                        {
                            // Disconnect is not awaited. Disposing destroyer then disposes the
                            // token source and the connection subscription together.
                            bleDevice.Disconnect();
                        }

                        DataUpdateTimerCancellation.Cancel();
                        destroyer.Dispose();

                        destroyer = new CompositeDisposable();
                    }
                    DataUpdateTimerCancellation = new CancellationTokenSource();

                    destroyer.Add(DataUpdateTimerCancellation);
                }
                catch (Exception e) { };
            });
        }

        /// <summary>
        /// The timer's first read comes ten seconds after this call; the read right away comes from
        /// onEnd.
        /// </summary>
        public void LoadBleDataRecurrently()
        {

            if (loadingDataStarted)
            {
                return;
            }

            loadingDataStarted = true;
            //Intent data request timer
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {

                //Checks that data must update if the live page is no longer visible or connection was cancelled
                if (stopConnection || DataUpdateTimerCancellation.IsCancellationRequested)
                {
                    // Clearing the flag lets a later call start a new timer, and returning false
                    // stops this one.
                    this.loadingDataStarted = false;
                    return false;
                }

                // Reads data
                try
                {
                    LoadBleData();
                }
                catch (Exception e)
                {
                    // ignored
                }

                return true;
            });

        }

        private BleDevice bleDevice = null;

        /// <summary>
        /// bleDevice must already be set, which LoadLiveData does before connecting. A diagnostics
        /// failure skips the rest of the pass, including DataLoaded. Network info and alarms each
        /// have their own try, so one failing does not stop the other.
        /// </summary>
        public async void LoadBleData()
        {
            if (bleDevice.IsConnected())
            {

                Connected = true;

                try
                {
                    var diagnostics = await bleDevice.GetDiagnostics(DataUpdateTimerCancellation.Token);
                    UpdateDiagnostics(diagnostics);

                    try
                    {
                        var networkStatus = await bleDevice.GetLastNetworkInfo();
                        updateNetworkStatus(networkStatus);
                    }
                    catch (Exception e)
                    {
                    }
                    try
                    {
                        var alarms = await bleDevice.GetAlarms(DataUpdateTimerCancellation.Token);
                        updateAlarms(alarms);
                    }
                    catch (Exception e)
                    {
                    }
                    // UpdateDiagnostics renders the widget groups only while DataLoaded is false,
                    // so it is set after the updates.
                    DataLoaded = true;
                    if (!_autoSwiped)
                    {
                        // Switches to tab 1 once, after the first read in which diagnostics
                        // succeeded.
                        await Device.InvokeOnMainThreadAsync(() => { _goToTab.Invoke(1);});
                        _autoSwiped = true;
                    }
                }
                catch (Exception e)
                {
                }
            }
            else
            {
                Connected = false;
            }
        }

        /// <summary>
        /// Creates the alarms view model on the first read from the alarm types and BLE alarm
        /// config loaded earlier. That first render and update run together on the main thread, and
        /// later updates run on the caller's thread.
        /// </summary>
        private void updateAlarms(Alarms alarms)
        {

            if (this.AlarmsLiveViewModel == null)
            {
                this.AlarmsLiveViewModel = new AlarmsLiveViewModel(alarmTypes, alarmConfig );
                Device.InvokeOnMainThreadAsync(() =>
                {
                    PageBuilder.RenderAlarms();
                    // The widget exists only now: the first read fills it here.
                    this.AlarmsLiveViewModel.update(alarms);
                });
                return;
            }
            this.AlarmsLiveViewModel.update(alarms);
        }

        /// <summary>
        /// With no view model and no info, there is nothing to show. The first info creates a view
        /// model if the configuration did not, and sets render so it is drawn even after
        /// DataLoaded.
        /// </summary>
        private void updateNetworkStatus(NetworkInfo networkInfo)
        {
            bool render = false;
            if (SignalPower == null)
            {
                if (networkInfo != null)
                {
                    SignalPower = new NetworkStatusLiveDiagnosticViewModel();
                    render = true;
                } else
                {
                    return;
                }
            }

            Device.InvokeOnMainThreadAsync(() =>
            {
                SignalPower.RegisteredToNetwork = networkInfo.RegistrationState;
                signalPower.WifiConnection = networkInfo.Wifi != null;
                signalPower.SignalStrenght = GetSignalStrength(networkInfo);
                signalPower.ConnectedToVebox = networkInfo.LastTransmissionState == NetworkInfo.TransmissionState.SUCCESS;
                signalPower.NetworkType = GetNetworkType(networkInfo);

                // The signal widget is rendered before the first full load or when its view model
                // was just created. Otherwise only its bound fields change.
                if (!DataLoaded || render)
                {
                    _pageBuilder.RenderSignalPower();
                }
            });
        }

        /// <summary>
        /// Wi-Fi takes priority over cell. No Wi-Fi and no cell gives UNKNOWN, as does any cell
        /// type not listed below.
        /// </summary>
        public static string GetNetworkType(NetworkInfo networkStatus)
        {
            if (networkStatus.Wifi != null) return "Wi-Fi";
            if (networkStatus.Cell == null) return "UNKNOWN";

            switch (networkStatus.Cell.Type)
            {
                case Bluetooth.dataModel.Cell.CellType.Cell2G:
                    return "2G";
                case Bluetooth.dataModel.Cell.CellType.Cell4G:
                    return "4G";
                case Bluetooth.dataModel.Cell.CellType.Cell5G:
                    return "4G";
                default:
                    return "UNKNOWN";
            }
        }



        /// <summary>
        /// Each view model takes its value from the BLE diagnostic list at its configured position.
        /// With 4 values, position 2 gets DiagnosticList[2], while position 5 is skipped and keeps
        /// its last value. Values are set on the main thread.
        /// </summary>
        private void UpdateDiagnostics(Bluetooth.dataModel.Diagnostics diagnostics)
        {

            foreach (LiveDiagnosticViewModel dvm in DiagnosticViewModels)
            {
                if (dvm.DiagnosticConfiguration.bleDiagnosticPosition >= diagnostics.DiagnosticList.Count)
                {
                    continue;
                }

                int diagnosticValue = diagnostics.DiagnosticList[dvm.DiagnosticConfiguration.bleDiagnosticPosition];

                Device.InvokeOnMainThreadAsync(() =>
                {
                    dvm.SetValue(diagnosticValue);
                });
        
            }

            // If this is the first time I'm rendering & updating data
            if (!DataLoaded)
            {
                // First pass: clear and render the three widget groups from the collections the
                // configuration loaders filled.
                Device.InvokeOnMainThreadAsync(() =>
                {
                    _pageBuilder.clearDiagnostics();
                    _pageBuilder.RenderTemperatures();
                    _pageBuilder.RenderDoorStatuses();
                    _pageBuilder.RenderStatuses();
                });
            }
        }


        /// <summary>
        /// Used for non-configurable models. Only the first configuration in the list is used, and
        /// an empty list returns early, keeping the previous widgets. It reads the device guid from
        /// _equipment, so the equipment passed in must carry its installation.
        /// </summary>
        private async Task LoadDiagnosticConfigurationOldAsync()
        {
            var response = await ApiRepository.GetDeviceConfigurationOld(_equipment.telemetryDeviceInstallation.device.guid);

            if (response.Response != null)
            {

                var configurations = response.Response;

                if (configurations.list.Count == 0)
                {
                    return;
                }

                var configuration = configurations.list[0];
                _pageBuilder.clearDiagnostics();

                SignalPower = null;
                Temperatures.Clear();
                DoorStatuses.Clear();
                Statuses.Clear();
                DiagnosticViewModels.Clear();

                // Each type gets at most one view model, checked in this order: door switch,
                // signal power, line chart (temperature with HACCP thresholds), then state. A type
                // matching none gets no widget.
                foreach (DiagnosticConfiguration.LiveDiagnosticType type in configuration.diagnosticTypeMappings)
                {

                    DiagnosticType d = type.diagnosticType;
                    LiveDiagnosticViewModel dvm = null;

                    if (d.isDoorStatusSwitch())
                    {
                        dvm = new DoorStatusRealTimeViewModel(type.GetBleDiagnosticConfiguration());
                        DoorStatuses.Add(dvm);
                    }
                    else if (d.isSignalPower())
                    {
                        SignalPower = new NetworkStatusLiveDiagnosticViewModel();
                    }
                    else if (d.hasLineChartWidgetRepresentation())
                    {
                        dvm = new TemperatureRealTimeViewModel(type.GetBleDiagnosticConfiguration(), GetHaccpThresholds(d));
                        Temperatures.Add(dvm);

                    }
                    else if (d.hasStateWidgetRepresentation())
                    {
                        dvm = new StatusRealTimeViewModel(type.GetBleDiagnosticConfiguration());
                        Statuses.Add(dvm);
                    }
                    // Signal power has its own view model, fed from network info, so it is kept
                    // out of the list UpdateDiagnostics reads.
                    if (dvm != null && !d.isSignalPower())
                    {
                        DiagnosticViewModels.Add(dvm);

                    }
                }
            }
            else
            {
                OnError(response.Error);
            }
        }

        /// <summary>
        /// Used for configurable models. alarmConfig is rebuilt here from the BLE alarm types of
        /// each kept entry, and entries targeting other equipment are skipped.
        /// </summary>
        private async Task LoadDiagnosticConfigurationAsync()
        {
            var response = await ApiRepository.GetDeviceConfiguration(_equipment.telemetryDeviceInstallation.device.guid);

            if (response.Response != null)
            {

                var configuration = response.Response;

                // Sorting uses DataConfiguration's own ordering, so the widgets in each group are
                // added in that order.
                configuration.dataConfiguration.Sort();

                _pageBuilder.clearDiagnostics();

                SignalPower = null;
                Temperatures.Clear();
                DoorStatuses.Clear();
                Statuses.Clear();
                DiagnosticViewModels.Clear();
                alarmConfig.Clear();

                foreach (DataConfiguration type in configuration.dataConfiguration)
                {

                    if (type.targetEquipmentGuid != EquipmentGuid)
                    {
                        continue;
                    }

                    foreach (DiagnosticDataConfigurationAlarm at in type.getBleAlarmTypes())
                    {
                        // BLE codes must be unique across the kept entries, since Dictionary.Add
                        // throws on a repeat.
                        alarmConfig.Add(at.alarm.bleCode, at);
                    }

                    DiagnosticType d = type.diagnosticType;
                    LiveDiagnosticViewModel dvm = null;

                    if (d.isDoorStatusSwitch())
                    {
                        dvm = new DoorStatusRealTimeViewModel(type.GetBleDiagnosticConfiguration());
                        DoorStatuses.Add(dvm);
                    }
                    else if (d.isSignalPower())
                    {
                        SignalPower = new NetworkStatusLiveDiagnosticViewModel();
                    }
                    else if (d.hasLineChartWidgetRepresentation())
                    {
                        dvm = new TemperatureRealTimeViewModel(type.GetBleDiagnosticConfiguration(), GetHaccpThresholds(d));
                        Temperatures.Add(dvm);
                    }
                    else if (d.hasStateWidgetRepresentation())
                    {
                        dvm = new StatusRealTimeViewModel(type.GetBleDiagnosticConfiguration());
                        Statuses.Add(dvm);
                    }

                    if (dvm!=null && !d.isSignalPower())
                    {
                        DiagnosticViewModels.Add(dvm);
                    }
                }
            }
            else
            {
                OnError(response.Error);
            }
        }

        /// <summary>
        /// Matches by diagnostic type guid and stops at the first match. It returns null when there
        /// are no configurations or no match, leaving that temperature view model without
        /// thresholds.
        /// </summary>
        private HaccpThresholds GetHaccpThresholds(DiagnosticType dt)
        {
            if (_haccpConfigurations.list == null)
            {
                return null;
            }
            JSONHaccpConfiguration hacpConf = null;

            for (int i = 0; i < _haccpConfigurations.list.Count && hacpConf == null; i++)
            {
                if (_haccpConfigurations.list[i].targetDiagnosticType.guid == dt.guid)
                {
                    hacpConf = _haccpConfigurations.list[i];
                }
            }

            if (hacpConf == null)
            {
                return null;
            }

            return new HaccpThresholds(hacpConf.minTemperature, hacpConf.maxTemperature);

        }

        private void OnError(ApiError error)
        {
        }


        /// <summary>
        /// Without view or edit permission nothing is fetched, and every threshold lookup returns
        /// null unless a list was loaded earlier. A failed response keeps the previous list.
        /// </summary>
        private async Task LoadHaccpConfigurations()
        {


            if (!PermissionsService.Equipment.HasPermissionToViewHaccp && !PermissionsService.Equipment.HasPermissionToEditHaccp)
            {
                return;
            }

            var response = await ApiRepository.GetHaccpConfigurations(EquipmentGuid);

            if (response.Response != null)
            {

                _haccpConfigurations = response.Response;
            }
        }


        /// <summary>
        /// Wi-Fi RSSI takes priority over cell RSSI. The result is null when the chosen RSSI is
        /// missing or when there is neither Wi-Fi nor cell info.
        /// </summary>
        public static double? GetSignalStrength(NetworkInfo networkStatus)
        {
            if (networkStatus.Wifi != null)
            {
                return ((Wifi)networkStatus.Wifi).Rssi ?? default(double?);
            }
            else if (networkStatus.Cell != null)
            {
                return networkStatus.Cell.Rssi ?? default(double?);
            } else
            {
                return null;
            }
        }
    }
}

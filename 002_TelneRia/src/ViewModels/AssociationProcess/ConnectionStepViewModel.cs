/*
 * Finds and connects the Bluetooth device that matches the device chosen in an earlier step, then
 * may run a firmware update on it and show its progress through bindable properties. The
 * constructor starts the search at once. StartSearchingDevice reuses the already connected device
 * when its id matches, and otherwise disconnects it and scans with a cancellable token. When the
 * connection stream first reports a connection, SetConnected updates the text and calls
 * StartFirmwareUpdate, which maps each update notification to the indicator, the progress bar and
 * the text. DisconnectDevice uses the shared token and deviceConnection fields to stop whichever
 * of these stages is still running.
 */
using Bluetooth;
using Telneria.Helpers;
using Telneria.Helpers.Observables;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Services.Data;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.FirmwareUpdate;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Telneria.ViewModels.AssociationProcess
{
    public class ConnectionStepViewModel : BaseViewModel
    {
        /// <summary>
        /// Passed to Process.Next so the process can tell which step is asking to advance.
        /// </summary>
        public static String TAG { get; } = "ConnectionStepViewModel";

        private bool _isFirmwareUploadLayoutVisibile;
        private bool _isProgressBarVisible;
        private double _progressBarValue;
        public BleDevice bleDevice;
        private string connectingText;
        /// <summary>
        /// Holds the connection-state subscription so it can be disposed either in its own callback
        /// or by DisconnectDevice.
        /// </summary>
        private IDisposable deviceConnection;
        /// <summary>
        /// Created only when a scan starts. It stays null when the already connected device is
        /// reused, so every use is null-guarded.
        /// </summary>
        private CancellationTokenSource token;
        private Observable<UploadNotification> updateOb;

        private string _firmwareUploadText = TranslationHelper.Translate("fragment_firmware_update_process_description_update_text");
        /// <summary>
        /// Starts true so the Next button stays hidden until StartFirmwareUpdate decides whether an
        /// update check is needed.
        /// </summary>
        private bool _hasToCheckUpdateFirmware = true;
        private bool _isFirmwareUploadIndicatorVisible = true;
        private bool _nextClickable = true;

        private bool isConnecting = true;

        public ConnectionStepViewModel(AssociationProcessViewModel process)
        {
            Process = process;

            // A tap that arrives while an earlier tap is still awaiting Process.Next is ignored,
            // because _nextClickable is false until that await finishes.
            NextCommand = new Command(async () => {
                if (!_nextClickable)
                    return;

                _nextClickable = false;

                await Process.Next(TAG, true);

                _nextClickable = true;
            });
            // StartSearchingDevice is async void, so the constructor returns while the scan and
            // the connection are still pending.
            this.StartSearchingDevice();
        }


        public AssociationProcessViewModel Process { get; set; }

        public Command NextCommand { get; set; }

        public string ConnectionText
        {
            get => connectingText;
            set => this.SetValue(ref connectingText, value);
        }

        public Boolean IsConnecting
        {
            get => isConnecting;
            set
            {
                this.SetValue(ref isConnecting, value);
                // ShowNextButton is computed from this field, so its change is raised as well.
                OnPropertyChanged(nameof(ShowNextButton));
            }
        }

        public Boolean HasToCheckUpdateFirmware
        {
            get => _hasToCheckUpdateFirmware;
            set
            {
                this.SetValue(ref _hasToCheckUpdateFirmware, value);
                OnPropertyChanged(nameof(ShowNextButton));
            }
        }

        public bool IsFirmwareUploadIndicatorVisible
        {
            get => _isFirmwareUploadIndicatorVisible;
            set => this.SetValue(ref _isFirmwareUploadIndicatorVisible, value);
        }

        public string FirmwareUploadText
        {
            get => _firmwareUploadText;
            set => this.SetValue(ref _firmwareUploadText, value);
        }

        public bool IsProgressBarVisible
        {
            get => _isProgressBarVisible;
            set => this.SetValue(ref _isProgressBarVisible, value);
        }

        public double ProgressBarValue
        {
            get => _progressBarValue;
            set => this.SetValue(ref _progressBarValue, value);
        }

        public bool IsFirmwareUploadLayoutVisibile
        {
            get => _isFirmwareUploadLayoutVisibile;
            set => this.SetValue(ref _isFirmwareUploadLayoutVisibile, value);
        }

        /// <summary>
        /// For example, after connecting IsConnecting is false, but when an update is needed
        /// HasToCheckUpdateFirmware stays true and the button stays hidden until a success or a
        /// final error clears it.
        /// </summary>
        public bool ShowNextButton { get => !isConnecting && !_hasToCheckUpdateFirmware; }

        public async void StartSearchingDevice()
        {
            // Leaving the step cancels the scan, which then ends here.
            try
            {
                // The model name and the code are joined with a space and passed as one argument
                // to the translated template.
                this.ConnectionText = string.Format(TranslationHelper.Translate("generic_try_to_connect"), Process.DeviceStepViewModel.GetResult().Core.model.name + " " + Process.DeviceStepViewModel.GetResult().Core.code);

                BleDevice device = BleManager.Instance.ConnectedDevice;

                //Check if connected device is the searched one
                if (device != null)
                {
                    //If not the searched device, disconnect it
                    if (device.IdDevice != Process.DeviceStepViewModel.Device.Core.idDevice)
                    {
                        try
                        {
                            // A failure to disconnect is ignored so the scan for the wanted device
                            // still runs.
                            await device.Disconnect();
                        }
                        catch (Exception e) { }
                        // The token is stored in the field before the scan so DisconnectDevice can
                        // cancel it while the scan is awaited.
                        token = new CancellationTokenSource();
                        this.bleDevice = await BleManager.Instance.ScanForDevice((uint)Process.DeviceStepViewModel.Device.Core.idDevice, token.Token);
                    }
                    else
                    {
                        this.bleDevice = device;
                    }
                } else
                {
                    token = new CancellationTokenSource();
                    this.bleDevice = await BleManager.Instance.ScanForDevice((uint)Process.DeviceStepViewModel.Device.Core.idDevice, token.Token);
                }

                // Stops before subscribing or connecting if the step was left after the scan
                // returned.
                if (token != null && token.IsCancellationRequested)
                    return;

                // The handler is attached before Connect is awaited, so it is already in place
                // when the state changes. Disposing it on the first connected state makes
                // SetConnected run only once.
                this.deviceConnection = this.bleDevice.ConnectionHandler.Subscribe(conn =>
                {
                    if (conn.IsConnected())
                    {
                        deviceConnection.Dispose();

                        SetConnected();
                    }
                });

                await this.bleDevice.Connect();
            }
            catch (OperationCanceledException) { }
        }

        private void SetConnected()
        {
            this.ConnectionText = string.Format(TranslationHelper.Translate("generic_connected_with_ble"), Process.DeviceStepViewModel.GetResult().Core.model.name, Process.DeviceStepViewModel.GetResult().Core.code);
            IsConnecting = false;

            StartFirmwareUpdate();
        }

        private void StartFirmwareUpdate()
        {
            // An update is checked only when the device has Bluetooth, the user's company is not a
            // manufacturer and the control firmware status is not KO. A false result shows the
            // Next button straight away.
            HasToCheckUpdateFirmware = Process.DeviceStepViewModel.GetResult().Core.hasBluetooth && !Authenticator.Get().LoggedUser.company.IsManufacturer() && !Process.DeviceStepViewModel.GetResult().Core.IsControlFirmwareStatusKO;

            if (!HasToCheckUpdateFirmware)
                return;

            this.updateOb = FirmwareUpdateManager.Start(Process.DeviceStepViewModel.GetResult().Core, false);

            updateOb.Subscribe(async upn => {
                // Success is tested on its own, outside the else-if chain below, so the same
                // notification is then also matched against that chain.
                if (upn.IsSuccess())
                {
                    SetFirmwareUpdateUI(false, false, TranslationHelper.Translate("fragment_firmware_update_success_title_text"));
                    HasToCheckUpdateFirmware = false;
                }

                if (upn.IsInit() || upn.IsSearchingDevice())
                {
                    SetFirmwareUpdateUI(true, false, TranslationHelper.Translate("fragment_firmware_update_process_description_update_text"));
                    
                    await Task.Delay(2000);
                }
                else if (upn.IsCheckFirmware() || upn.IsUploadNotification() || upn.IsDownloadFirmware())
                {
                    SetFirmwareUpdateUI(true, false, TranslationHelper.Translate("fragment_firmware_update_loading_title_text"));
                }
                else if (upn.IsUploading())
                {
                    // For example, uploadPercent 42 gives the loading text plus " 42%", a visible
                    // bar and ProgressBarValue 0.42. With null, the bar is hidden and no percent
                    // is shown.
                    SetFirmwareUpdateUI(true, upn.uploadPercent != null, TranslationHelper.Translate("fragment_firmware_update_loading_title_text") + (upn.uploadPercent == null ? "" : " " + upn.uploadPercent + "%"));

                    if (upn.uploadPercent != null)
                        ProgressBarValue = (upn.uploadPercent ?? 0) / 100.0;
                }
                else if (upn.IsInstalling())
                {
                    var text = TranslationHelper.Translate("fragment_firmware_update_process_description_install_text");
                    if(upn.installationSecondsRemain != null)
                    {
                        // The values are nullable ints, and ?? 0 unwraps them. For example, 125
                        // seconds gives minutes 2 and seconds 5, shown as "2 : 05".
                        var minutes = (upn.installationSecondsRemain / 60) ?? 0;
                        var seconds = (upn.installationSecondsRemain % 60) ?? 0;
                        text += "\n" + minutes + " : " + ((seconds >= 10) ? "" + seconds : "0" + seconds);
                    }
                    
                    SetFirmwareUpdateUI(true, false, text);
                }
                else if (upn.IsIntermediateError())
                {
                    // An intermediate error only shows the waiting text and keeps the update
                    // pending, so Next stays hidden.
                    SetFirmwareUpdateUI(true, false, TranslationHelper.Translate("fragment_firmware_update_process_description_wait_connection_text"));
                }
                else if (upn.IsError())
                {
                    SetFirmwareUpdateUI(true, false, TranslationHelper.Translate("fragment_firmware_update_process_description_wait_connection_text"));

                    // A final error ends the check, so the Next button appears even though the
                    // update did not succeed.
                    HasToCheckUpdateFirmware = false;
                }
            });

            // Sets the starting layout of the update section: indicator on, no progress bar.
            IsFirmwareUploadIndicatorVisible = true;
            IsProgressBarVisible = false;
            IsFirmwareUploadLayoutVisibile = true;
        }

        public void SetFirmwareUpdateUI(bool isFirmwareUploadIndicatorVisible, bool isProgressBarVisible, String text)
        {
            this.IsFirmwareUploadIndicatorVisible = isFirmwareUploadIndicatorVisible;
            this.IsProgressBarVisible = isProgressBarVisible;
            this.FirmwareUploadText = text;
        }

        /// <summary>
        /// The scan is cancelled first, so a StartSearchingDevice still waiting on it ends through
        /// cancellation. Each step swallows its own exception so the later steps still run. The
        /// subscription and the connection are only touched once a device was found.
        /// </summary>
        internal async Task DisconnectDevice()
        {
            try
            {
                this.token?.Cancel();
            }
            catch (Exception e) { }

            if(bleDevice != null)
            {
                try
                {
                    this.deviceConnection.Dispose();
                }
                catch (Exception e) { }

                try
                {
                    await this.bleDevice.Disconnect();
                } catch(Exception e) { }
            }
        }
    }
}

/*
 * Runs a firmware update for one telemetry device over Bluetooth LE as a chain of async steps. The
 * steps are: scan and connect, optionally download the device log and post it, read the device
 * info, ask the server whether an update is due, download the image, upload it, wait out an
 * install countdown, reconnect and verify, then patch the server with OK or KO. Every step reports
 * through SetState, which pushes an UploadNotification to the observable returned by the static
 * Start. SetState also turns errors into retries while retryTimesAvailable lasts, restarting the
 * chain after a short delay. The steps share bleDevice, the cancellation token, firmwareToUpdate
 * and timerMillis.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Bluetooth;
using Bluetooth.dataModel;
using Bluetooth.exception;
using Bluetooth.utils;
using Telneria.Helpers;
using Telneria.Helpers.Observables;
using Telneria.Models.Api;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Database;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Telneria.Services.FirmwareUpdate
{
    public class FirmwareUpdateManager
    {
        /// <summary>
        /// Install countdowns: 90 s by default and 240 s for SC4 beer, SC4 Modbus and direct
        /// models. Start picks one into timerMillis.
        /// </summary>
        private static int INSTALLATION_DEFAULT_DELAY_MILLIS = 1000 * 90;
        private static int INSTALLATION_SC4_DELAY_MILLIS = 1000 * 240;
        private static int RESTART_DELAY_MILLIS = 2000;
        /// <summary>
        /// SetState checks this before Restart decrements it, so starting at 3 gives three restarts
        /// (3→2, 2→1, 1→0), and the fourth error is final. NotifyInstallationKO sets it to 0 to
        /// make its error final.
        /// </summary>
        private int retryTimesAvailable = 3;

        public enum State
        {
            INIT,
            SEARCHING_DEVICE,
            GET_LOG_AND_POST,
            GET_INFO,
            CHECK_FIRMWARE,
            DOWNLOAD_FIRMWARE,
            UPLOADING,
            INSTALLING,
            CHECK_INSTALLATION,
            UPLOAD_NOTIFICATION,
            SUCCESS,
            SUCCESS_LOG,

            ERROR_LOG,
            ERROR_GET_INFO,
            ERROR_GET_LAST_FIRMWARE,
            ERROR_DOWNLOAD_FIRMWARE,
            ERROR_UPLOADING,
            ERROR_CHECK_INSTALLATION,
            ERROR_CONNECTION,
            ERROR_NOTIFICATION,

            INTERMEDIATE_ERROR,
            LOG_SKIP
        }

        private State state;
        private TelemetryDeviceCore device;
        /// <summary>
        /// Created once and kept across restarts, so subscribers see every notification of the
        /// whole run.
        /// </summary>
        private readonly Observable<UploadNotification> uploadObservable;
        private BleDevice bleDevice;
        /// <summary>
        /// Start replaces this pair on every run, and ClearLeaks cancels the old source so awaits
        /// still using its token stop.
        /// </summary>
        private CancellationTokenSource token;
        private CancellationToken cancellationToken;
        /// <summary>
        /// Set by CheckWebUpdate and read by CheckInstallation and NotifyInstallation to compare
        /// and report the installed firmware.
        /// </summary>
        private TelemetryDeviceFirmware firmwareToUpdate;
        /// <summary>
        /// Passed to GetFirmwareMedia, and its xSignature is read later when building the upload's
        /// FileTransfer.
        /// </summary>
        private readonly HeadersReader headersReader = new HeadersReader();
        int timerMillis;
        bool isForceLog;


        /// <summary>
        /// Private, and the flow begins immediately, so the only entry is the static Start, which
        /// hands back the observable.
        /// </summary>
        private FirmwareUpdateManager(TelemetryDeviceCore td, bool isForceLog)
        {
            device = td;
            this.isForceLog = isForceLog;
            uploadObservable = new Observable<UploadNotification>();
            Start();
        }
        
        /// <summary>
        /// When resuming from the installation check, it skips INIT and the log and firmware steps
        /// and goes straight to verifying after the connection.
        /// </summary>
        void Start(bool startFromCheckInstallation = false)
        {
            token = new CancellationTokenSource();
            cancellationToken = token.Token;
            if (!startFromCheckInstallation)
                SetState(State.INIT);
            SearchDeviceAndConnect(async () =>
            {
                if (startFromCheckInstallation)
                {
                    device.SetWait();
                    CheckInstallation();
                }
                else
                {
                    //0. START
                    timerMillis = (device.model.IsSc4Beer || device.model.IsSc4Modbus || device.model.IsDirect) ? INSTALLATION_SC4_DELAY_MILLIS : INSTALLATION_DEFAULT_DELAY_MILLIS;
                    // Awaited so the log step finishes before the firmware check begins. With
                    // isForceLog only the log is handled.
                    await GetLogAndPost();
                    if (!isForceLog)
                        CheckFirmware();
                }

            });
        }
        
        /// <summary>
        /// ClearLeaks nulls firmwareToUpdate, so it is saved first. It is put back only when
        /// resuming at the installation check, which needs it for the comparison.
        /// </summary>
        async void Restart(bool startFromCheckInstallation = false)
        {
            retryTimesAvailable--;
            var firmware = firmwareToUpdate;
            ClearLeaks();
            if (startFromCheckInstallation)
                firmwareToUpdate = firmware;
            await Task.Delay(RESTART_DELAY_MILLIS);
            Start(startFromCheckInstallation);
        }

        public void ClearLeaks()
        {
            try
            {
                firmwareToUpdate = null;

                token?.Cancel();
                token = null;
            }
            catch (Exception e)
            {
                //ignored
            }
            
        }
        /// <summary>
        /// Disconnects the current device, if any, before dropping it and cancelling pending work.
        /// </summary>
        public async Task Clear()
        {
            if (bleDevice != null)
                await bleDevice.Disconnect();
            bleDevice = null;
            ClearLeaks();
        }

        /// <summary>
        /// Example: ERROR_UPLOADING with 2 retries left becomes INTERMEDIATE_ERROR, is published,
        /// and triggers Restart. isCheckInstallation is read from the original state before it is
        /// replaced, so a failed check resumes at the check.
        /// </summary>
        async void SetState(State s, int? percent = null, int? secondsRemain = null)
        {
            var notification = new UploadNotification(s, percent, secondsRemain);
            var isCheckInstallation = notification.IsCheckInstallationError();
            state = notification.IsError() && retryTimesAvailable > 0 ? State.INTERMEDIATE_ERROR : s;
            notification.state = state;

            uploadObservable.Track(notification);
            Console.WriteLine("FIRMWARE UPDATE: {0} -> {1}%", state, percent);
            if (notification.IsIntermediateError())
                // Aspetto 2 secondi e poi riprovo
                Restart(isCheckInstallation);
            else if (notification.IsSuccess())
                ClearLeaks();
        }

        void OnLogDownload(object sender, long e)
        {
        }

        /// <summary>
        /// Posts the log only when logging is enabled and there is no saved record, or the record
        /// reports WasSentMoreThanOneHourAgo, or the log is forced.
        /// </summary>
        async Task GetLogAndPost()
        {
            SetState(State.GET_LOG_AND_POST);
            var dbLog = await App.Database.GetDeviceLog(device.idDevice);
            // ALWAYS POST LOG IN THESE CASES
            if ((dbLog == null || dbLog.WasSentMoreThanOneHourAgo() || isForceLog) && device.logEnabled)
            {
                var p = new Progress<long>();
                try
                {
                    const FileTransfer.DownloadType downloadType = FileTransfer.DownloadType.WithHeaderToRemove;
                    
                    var log = await bleDevice.Download(downloadType, progress: p, token: cancellationToken);
                    var downlaodDate = DateTime.Now;
                    // The signature goes to the server as its type and value joined by a single
                    // space.
                    var r = await ApiRepository.PostDeviceLog(device.guid, log.RawPacket, log.SignatureType + " " + log.Signature, downlaodDate);
                    if (r.Response != null)
                    {
                        // Saving the download date only after a successful post restarts the
                        // one-hour window.
                        await App.Database.SaveDeviceLog(new DeviceLog(downlaodDate, device.idDevice));
                        SetState(State.SUCCESS_LOG);
                    }
                    else
                        SetState(State.ERROR_LOG);
                }
                catch (ResourceNotFound)
                {
                    SetState(State.SUCCESS_LOG);
                }
                catch (Exception)
                {
                    SetState(State.ERROR_LOG);
                }
            }
            else
            {
                SetState(State.LOG_SKIP);
            }
        }

        /// <summary>
        /// Reads the device's firmware type and build for the server query.
        /// </summary>
        async void CheckFirmware()
        {
            SetState(State.GET_INFO);

            try
            {
                var info = await bleDevice.GetInfo();
                CheckWebUpdate(info);
            }
            catch (Exception e)
            {
                SetState(State.ERROR_GET_INFO);
            }
        }

        /// <summary>
        /// Updates when the server says so or when the device has IsControlFirmwareStatusForce set.
        /// Otherwise the run ends in SUCCESS.
        /// </summary>
        private async void CheckWebUpdate(Info info)
        {
            SetState(State.CHECK_FIRMWARE);
            var r = await ApiRepository.GetLatestFirmwareVersion(device.guid, info.FirmwareType,
                info.FirmwareBuild);

            if (r.Response != null)
            {
                if (r.Response.shouldUpdate
                || device.IsControlFirmwareStatusForce)
                {
                    firmwareToUpdate = r.Response.latest;
                    DownloadFirmware(r.Response);
                }
                else
                    SetState(State.SUCCESS);
            }
            else
            {
                SetState(State.ERROR_GET_LAST_FIRMWARE);
            }
        }

        /// <summary>
        /// The image is written to a fixed file name in the app data folder, and that file is
        /// uploaded.
        /// </summary>
        private async void DownloadFirmware(LatestFirmware latestFirmware)
        {
            SetState(State.DOWNLOAD_FIRMWARE);

            var r = await ApiRepository.GetFirmwareMedia(latestFirmware.latest.guid, device.guid, headersReader);
            if (r.Response != null)
            {
                var uri = Path.Combine(FileSystem.AppDataDirectory, FileHelper.FIRMWARE_FILE_NAME);
                FileHelper.GetInstance().WriteBytes(uri, r.Response);
                UploadFirmware(new FileInfo(uri));
            }
            else
            {
                SetState(State.ERROR_DOWNLOAD_FIRMWARE);
            }
        }

        /// <summary>
        /// Forwards each upload progress value as the UPLOADING percent.
        /// </summary>
        private void OnFwUpdate(object sender, int e)
        {
            SetState(State.UPLOADING, e);
        }
        /// <summary>
        /// Expects the header as "&lt;hash&gt; &lt;signature&gt;". Example: "SHA256 ab12" gives
        /// SECP256R1_SHA256, and any other parsed first word gives SECP256R1_SHA512. Without a
        /// space the result is null.
        /// </summary>
        public static HashUtils.SignatureType? GetSignatureHashType(HeadersReader hr)
        {
            if(hr.xSignature!=null){
                var split = hr.xSignature.Split(" ");
                if(split.Length > 1)
                {
                    try
                    {
                        _ = Enum.TryParse(split[0], out HashUtils.HashType ht);

                        return ht.Equals(HashUtils.HashType.SHA256) ? HashUtils.SignatureType.SECP256R1_SHA256 : HashUtils.SignatureType.SECP256R1_SHA512;
                    }
                    catch (ArgumentException)
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the second space-separated word of the header, for example "SHA512 ab12" gives
        /// "ab12", or null when there is no space.
        /// </summary>
        public static string GetSignature(HeadersReader hr)
        {
            if(hr.xSignature!=null){
                var split = hr.xSignature.Split(" ");
                if(split.Length > 1)
                {
                    try
                    {
                        return split[1];
                    }
                    catch (ArgumentException)
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// After the upload the device is disconnected while it installs. Then a one-second timer
        /// counts timerMillis down: 90000 ms gives 90 ticks, with the seconds left published each
        /// tick.
        /// </summary>
        private async void UploadFirmware(FileInfo fileInfo)
        {
            SetState(State.UPLOADING);
            var progress = new Progress<int>();
            try
            {
                progress.ProgressChanged += OnFwUpdate;
                FileTransfer fileTransfer = new FileTransfer(fileInfo, GetSignatureHashType(headersReader), GetSignature(headersReader));
                const FileTransfer.UploadType uploadType = FileTransfer.UploadType.FwUpdate;
                await bleDevice.Upload(uploadType, fileTransfer, progress, cancellationToken);
                await bleDevice.Disconnect();
                SetState(State.INSTALLING, timerMillis / 1000);
                // Device.StartTimer repeats while the callback returns true, so the timer stops at
                // zero. That is when the reconnect and installation check start.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    try
                    {
                        timerMillis -= 1000;
                        SetState(State.INSTALLING, secondsRemain: timerMillis / 1000);
                        if (timerMillis <= 0)
                            SearchDeviceAndConnect(() =>
                            {
                                device.SetWait();
                                CheckInstallation();
                            });
                        return timerMillis > 0;
                    }
                    catch (Exception e)
                    {
                        SetState(State.ERROR_UPLOADING);
                        return false;
                    }

                });
            }
            catch (Exception e)
            {
                SetState(State.ERROR_UPLOADING);
            }
            finally
            {
                // Detached in every case, so later progress reports no longer reach SetState.
                progress.ProgressChanged -= OnFwUpdate;
            }
        }

        /// <summary>
        /// Verifies against firmwareToUpdate after the device has reconnected following the
        /// install.
        /// </summary>
        async void CheckInstallation()
        {
            SetState(State.CHECK_INSTALLATION);
            try
            {
                var info = await bleDevice.GetInfo(cancellationToken);
                // A mismatch in either build or type reports KO to the server and ends with a
                // final error, so no retry follows.
                if (info.FirmwareBuild != firmwareToUpdate.build || info.FirmwareType != firmwareToUpdate.typeAppname)
                {
                    NotifyInstallationKO();
                    return;
                }

                await NotifyInstallationOK();
            }
            catch (Exception e)
            {
                SetState(State.ERROR_CHECK_INSTALLATION);
            }
        }

        /// <summary>
        /// Optionally adds the firmware guid to the patch, using the device's current firmware when
        /// there is no target. It then sends the patch stamped with the current time and publishes
        /// the sent state on success.
        /// </summary>
        private async Task NotifyInstallation(JsonPatch jsonPatch, bool notifyFirmwareVersion = true, State sent = State.SUCCESS)
        {
            if (notifyFirmwareVersion)
            {
                jsonPatch.list.Add(
                    new JsonPatchValue(
                        JsonPatchValue.OpType.REPLACE,
                        "/core/firmware/guid",
                        firmwareToUpdate == null ? device.firmware.guid : firmwareToUpdate.guid
                    )
                );
            }

            SetState(State.UPLOAD_NOTIFICATION);
            var r = await ApiRepository.PatchDeviceData(
                    device.guid,
                    DateUtils.ToSendIso8601Zoned(DateTime.Now),
                    jsonPatch
                );
            if (r.Response != null)
                SetState(sent);
            else
                SetState(State.ERROR_NOTIFICATION);
        }

        /// <summary>
        /// The firmware guid is left out because the device did not take the new image.
        /// </summary>
        private async void NotifyInstallationKO()
        {
            JsonPatch jp = new JsonPatch();
            jp.list.Add(
                new JsonPatchValue(
                    JsonPatchValue.OpType.REPLACE,
                    "/core/cfStatus",
                    "KO"
                )
            );
            retryTimesAvailable = 0;
            await NotifyInstallation(jp, false, State.ERROR_CHECK_INSTALLATION);
        }

        private async Task NotifyInstallationOK(bool notifyFirmwareVersion = true)
        {
            JsonPatch jp = new JsonPatch();
            jp.list.Add(
                new JsonPatchValue(
                    JsonPatchValue.OpType.REPLACE,
                    "/core/cfStatus",
                    "OK"
                )
            );
            await NotifyInstallation(jp, notifyFirmwareVersion);
        }

        /// <summary>
        /// Reuses the connected device if it has the right id. Otherwise it disconnects a different
        /// device first, scans for this one, then connects and waits until the connection handler
        /// reports connected.
        /// </summary>
        async void SearchDeviceAndConnect(Action onConnected)
        {
            try
            {
                SetState(State.SEARCHING_DEVICE);
                BleDevice dev;
                if ((dev = BleManager.Instance.ConnectedDevice) == null)
                    bleDevice = await BleManager.Instance.ScanForDevice((uint)device.idDevice,
                        (token = new CancellationTokenSource()).Token);
                else if (dev.IdDevice != device.idDevice)
                {
                    try
                    {
                        await dev.Disconnect();
                    }
                    catch (Exception e)
                    {
                        //ignored
                    }

                    bleDevice = await BleManager.Instance.ScanForDevice((uint)device.idDevice, cancellationToken);
                }
                else
                    bleDevice = dev;

                try
                {
                    await bleDevice.Connect();
                }
                catch (Exception e)
                {
                    SetState(State.ERROR_CONNECTION);
                    return;
                }

                await bleDevice.ConnectionHandler.FirstAsync(c => c.IsConnected()).ToTask(token);
                onConnected();
            }
            catch (Exception e)
            {
                ClearLeaks();
                // A cancel comes from this update's own restart; any other failure of the search
                // is told to subscribers as a connection error.
                if (!(e is OperationCanceledException))
                    SetState(State.ERROR_CONNECTION);
            }
            
        }

        /// <summary>
        /// Entry point: builds a manager, which starts at once, and returns its notification
        /// stream.
        /// </summary>
        public static Observable<UploadNotification> Start(TelemetryDeviceCore td, bool isForceLog = false)
        {
            return new FirmwareUpdateManager(td, isForceLog).uploadObservable;
        }
    }
}

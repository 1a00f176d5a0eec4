/*
 * Drives a calibration step for a device's temperature inputs. It loads the calibrable sources
 * from the server, finds or connects the device over BLE, and zeroes its calibration offsets. It
 * then shows live readings so the user can enter offsets, which are written back to the device and
 * then to the server. A 10-second timer keeps refreshing the readings, and it starts only after a
 * successful offset write. Reads and writes cancel each other's token sources so they do not
 * overlap, and every token source and the timer live in one composite disposable that Next, Back
 * and Close dispose, which also stops the retry loops.
 */
using Plugin.BLE.Abstractions.Exceptions;
using Bluetooth;
using Bluetooth.exception;
using Bluetooth.utils;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;
using CalibrationProcess = Telneria.ViewModels.EquipmentPageVM.Calibration.CalibrationProcess;
using Telneria.Services.Data.RestApi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Timer = System.Timers.Timer;

namespace Telneria.ViewModels.EquipmentPageVM.Calibration
{
    public class CalibrationConfigurationViewModel : StatedUiElement, IProcessViewModel
    {
        public const string Tag = nameof(CalibrationConfigurationViewModel);

        private readonly CalibrationProcess _process;
        private readonly CompositeDisposable _destroyer;

        private CancellationTokenSource _bleConnectionToken;
        private CancellationTokenSource _temperatureReadingToken;
        private CancellationTokenSource _writeToken;

        private readonly Timer _temperatureReadingTimer;

        private ObservableCollection<CalibrationInfo> _calibrationInfos;
        private bool _allValid;

        private bool _bleLoading;
        private bool _lostConnection;
        private string _loadingMex;
        private BleDevice _bleDevice;

        public CalibrationConfigurationViewModel(CalibrationProcess process)
        {
            _process = process;
            _allValid = true;

            _destroyer = new CompositeDisposable();

            _calibrationInfos = new ObservableCollection<CalibrationInfo>();

            _bleConnectionToken = new CancellationTokenSource();
            _temperatureReadingToken = new CancellationTokenSource();
            _writeToken = new CancellationTokenSource();

            // Not started here: WriteOffsets starts it after a successful write, which during
            // FetchData is the zeroing done by ResetOffsets.
            _temperatureReadingTimer = new Timer(TimeSpan.FromSeconds(10).TotalMilliseconds);
            // This async handler runs off the UI thread with no caller to observe failures, so
            // exceptions are handled here. A lost device connection starts the endless
            // reconnection loop, while cancellation and disposal mean a write took over or the
            // screen was closed.
            _temperatureReadingTimer.Elapsed += async (_, _) =>
            {
                try
                {
                    await UpdateTemperatureLabels(_temperatureReadingToken.Token);
                }
                catch (DeviceConnectionException)
                {
                    await RecoverConnection();
                }
                catch (OperationCanceledException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            };
            _temperatureReadingTimer.AutoReset = true;

            // After disposal, touching these sources throws ObjectDisposedException, which several
            // catch clauses below treat as a quiet exit rather than an error.
            _destroyer.Add(_bleConnectionToken);
            _destroyer.Add(_temperatureReadingToken);
            _destroyer.Add(_writeToken);
            _destroyer.Add(_temperatureReadingTimer);
        }

        #region Properties

        public ObservableCollection<CalibrationInfo> CalibrationInfos
        {
            get => _calibrationInfos;
            set => SetValue(ref _calibrationInfos, value);
        }

        public bool BleLoading
        {
            get => _bleLoading;
            set => SetValue(ref _bleLoading, value);
        }

        public bool LostConnection
        {
            get => _lostConnection;
            set => SetValue(ref _lostConnection, value);
        }

        public string LoadingMex
        {
            get => _loadingMex;
            set => SetValue(ref _loadingMex, value);
        }

        public bool AllValid
        {
            get => _allValid;
            set => SetValue(ref _allValid, value);
        }

        #endregion

        #region Actions

        public async Task Next()
        {
            // Stops readings, writes and scans and disconnects the device before the process moves
            // on; the instance cannot be reused afterwards because its token sources and timer are
            // disposed.
            CloseConnection();
            await _process.Next(Tag, true);
        }

        public async Task Back()
        {
            CloseConnection();
            await _process.Previous(Tag);
        }

        public async Task Close()
        {
            CloseConnection();
            await _process.CloseProcess();
        }

        #endregion

        #region Data

        /// <summary>
        /// Returns true only when the server configuration loaded and the device is still connected
        /// after its offsets were zeroed and a full temperature read succeeded; BleException and
        /// ObjectDisposedException give false, and other exceptions propagate.
        /// </summary>
        public async Task<bool> FetchData()
        {
            var configurationOk = await FetchDeviceConfigurations();
            LoadingMex = string.Format(
                TranslationHelper.Translate("generic_try_to_connect"), _process.DeviceCore.code);
            // wait for ble connection
            await Task.Run(async () =>
            {
                // The loop ends only once a connected device is returned, pausing 2 seconds after
                // a null result; a device that is found but not connected is fetched again with no
                // pause.
                do
                {
                    _bleDevice = await FetchBleDevice();
                    if (_bleDevice == null) { await Task.Delay(2000); }
                } while (_bleDevice == null || !_bleDevice.IsConnected());
            });

            if (_bleDevice == null)
            {
                return false;
            }

            try
            {
                if (_bleDevice.IsConnected())
                {
                    // Offsets are zeroed first so the readings that follow are raw sensor values;
                    // the successful write also starts the periodic reading timer.
                    LoadingMex = TranslationHelper.Translate("calibration_resetting_offset");
                    await ResetOffsets();
                    LoadingMex = TranslationHelper.Translate("calibration_reading_temperature");
                    var updatedTempLabels = false;
                    // Retries once a second until one read completes for every configured source.
                    while (!updatedTempLabels)
                    {
                        updatedTempLabels = await UpdateTemperatureLabels(_temperatureReadingToken.Token);
                        if (!updatedTempLabels) { await Task.Delay(1000); }
                    }

                    LoadingMex = "";

                    // Rechecks the connection because the read loop may have run several attempts.
                    return _bleDevice is { } && _bleDevice.IsConnected() && configurationOk;
                }
            }
            catch (Exception e)
            {
                if (e is BleException || e is ObjectDisposedException)
                {
                    // error already handled no need to do further actions
                    return false;
                }

                throw;
            }

            return false;
        }

        /// <summary>
        /// Builds one CalibrationInfo per data configuration whose diagnostic type has a line-chart
        /// representation, each paired with the validator of its CALIBRATION_VALUE alarm parameter.
        /// Returns false on the first API error, and infos added before that error stay in the
        /// collection. First throws if a source has no CALIBRATION_VALUE parameter.
        /// </summary>
        private async Task<bool> FetchDeviceConfigurations()
        {
            var response = await ApiRepository.GetDeviceConfiguration(
                _process.DeviceCore.guid
            );

            if (response.Error != null)
            {
                return false;
            }

            var sourceConfigurations = response.Response.dataConfiguration.Where(
                dataConf => dataConf.diagnosticType.hasLineChartWidgetRepresentation()
            ).ToList();

            // Cleared before refilling so repeated calls do not duplicate entries; the same
            // collection instance is kept, so bound views see the changes.
            _calibrationInfos.Clear();
            foreach (var dataConfiguration in sourceConfigurations)
            {
                // The request takes only the device guid, so the same backbone is fetched again
                // for each source.
                var backboneResponse = await ApiRepository.GetDeviceConfigurationBackbone(
                    _process.DeviceCore.guid
                );

                if (backboneResponse.Error != null)
                {
                    return false;
                }

                var alarmBackbones = backboneResponse.Response.getConfigurableAlarmsBySourceAcquisition(
                    dataConfiguration.dataSource,
                    dataConfiguration.dataAcquisitions
                );

                _calibrationInfos.Add(new CalibrationInfo(
                        dataConfiguration,
                        alarmBackbones.parameters.First(
                            p => p.meaning == "CALIBRATION_VALUE"
                        ).validator
                    )
                );
            }

            return true;
        }

        /// <summary>
        /// Reuses the manager's current connection when it is this device; otherwise it scans by id
        /// and connects. Returns null when the device has no Bluetooth, when the scan finds
        /// nothing, or when the connection token was cancelled or disposed, and that last case also
        /// flags the lost connection and the error state.
        /// </summary>
        private async Task<BleDevice> FetchBleDevice()
        {
            var device = _process.DeviceCore;

            if (!device.hasBluetooth)
            {
                return null;
            }

            BleDevice bleDevice = null;
            try
            {
                var connectedDevice = BleManager.Instance.ConnectedDevice;
                if (connectedDevice is { })
                {
                    if (connectedDevice.IdDevice == device.idDevice)
                    {
                        return connectedDevice;
                    }

                    // A different device that is connected is disconnected before the scan starts.
                    await connectedDevice.Disconnect();
                }

                bleDevice ??= await BleManager.Instance.ScanForDevice(
                    (uint)device.idDevice, _bleConnectionToken.Token
                );

                if (bleDevice != null)
                {
                    await bleDevice.ConnectAsync(_bleConnectionToken.Token);
                }
            }
            catch (Exception e)
            {
                // Cancellation comes from a temperature read cancelling the connection token
                // mid-scan, or from CloseConnection having disposed it.
                if (e is ObjectDisposedException || e is OperationCanceledException)
                {
                    SetError();
                    LogHelper.E(Tag, $"Error fetching ble device: {e.Message}");
                    LostConnection = true;
                    return null;
                }

                throw;
            }

            return bleDevice;
        }

        private async Task RecoverConnection()
        {
            SetLoading();

            _bleDevice = null;
            if (!_destroyer.IsDisposed)
            {
                // UpdateTemperatureLabels cancels the connection token and never renews it, so a
                // fresh source is created before scanning again.
                _bleConnectionToken.Dispose();
                _bleConnectionToken = new CancellationTokenSource();
            }
            // Retries every second with no limit until the screen is closed.
            while (_bleDevice == null && !_destroyer.IsDisposed)
            {
                _bleDevice = await FetchBleDevice();
                if (_bleDevice == null)
                {
                    await Task.Delay(1000);
                }
            }

            // Also reached when the loop ends because the screen was closed.
            SetSuccess();
        }


        private void CloseConnection()
        {
            // Cancels all pending work and starts a disconnect without awaiting it. It then
            // disposes every token source and the timer, which makes the loops that check
            // IsDisposed stop.
            _writeToken.Cancel();
            _temperatureReadingToken.Cancel();
            _bleConnectionToken.Cancel();

            _bleDevice?.Disconnect();

            _destroyer.Dispose();
        }

        /// <summary>
        /// Writes zero to every calibration register until a write succeeds or the screen closes,
        /// waiting 2 seconds after each false result.
        /// </summary>
        private async Task ResetOffsets()
        {
            var ok = false;
            do
            {
                try
                {
                    ok = await WriteOffsets(true);
                    if (!ok) { await Task.Delay(2000); }
                }
                catch (BleException e)
                {
                    LogHelper.E(Tag, $"Error writing offsets: {e.Message}");
                }
            } while (!ok && !_destroyer.IsDisposed);
        }

        /// <summary>
        /// Returns false when there is no device, when the token is cancelled during the initial
        /// 1-second wait, or on a BleException. A DeviceConnectionException marks the connection as
        /// lost and is rethrown, so the timer handler can start recovery.
        /// </summary>
        private async Task<bool> UpdateTemperatureLabels(CancellationToken token)
        {
            if (_bleDevice == null)
            {
                return false;
            }

            // Cancelling these gives the read priority over a pending offset write or connection
            // attempt; the write token is renewed only after a successful read.
            _writeToken.Cancel();
            _bleConnectionToken.Cancel();
            try
            {
                await Task.Delay(1000, token);
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            try
            {
                var diagnostics = await _bleDevice.GetDiagnostics(token);
                foreach (var calibrationInfo in CalibrationInfos)
                {
                    if (calibrationInfo is { })
                    {
                        // Each raw diagnostic is converted from tenths of Kelvin to Celsius, then
                        // to the user's chosen unit, and rounded to one decimal.
                        var value = Math.Round(
                            AppSettingsHelper.GetTemperatureValueFromCelsius(
                                UnitOfMeasurementHelper.FromTenthOfKelvinToCelsius(
                                    diagnostics.DiagnosticList[calibrationInfo.DiagnosticBleCode]
                                )
                            ), 1
                        );

                        // Reads can run on the timer's thread, so bound labels are updated on the
                        // main thread.
                        await Device.InvokeOnMainThreadAsync(() => { calibrationInfo.ChangeTemperature(value); });
                    }
                }
            }
            catch (Exception e)
            {
                if (e is BleException || e is DeviceConnectionException)
                {
                    LogHelper.E(Tag, $"Error reading temperature: {e.Message}");

                    if (e is DeviceConnectionException)
                    {
                        LostConnection = true;
                        SetError();
                        throw;
                    }

                    return false;
                }

                throw;
            }

            // Renewed so that a write started after this read gets an uncancelled token.
            _writeToken.Dispose();
            _writeToken = new CancellationTokenSource();

            return true;
        }

        /// <summary>
        /// Writes each info's offset, or zero when zero is true, to its calibration register as an
        /// unsigned 16-bit value. The periodic reading stops first and restarts only after a
        /// successful write, so after a failure the timer stays stopped and the reading token stays
        /// cancelled. Returns false for a missing device, a closed screen, a
        /// MessageTimeoutException or a BleException.
        /// </summary>
        private async Task<bool> WriteOffsets(bool zero = false)
        {
            try
            {
                if (_bleDevice == null)
                {
                    return false;
                }

                _temperatureReadingToken.Cancel();
                _temperatureReadingTimer.Stop();
                // Gives an in-flight read time to see the cancellation before the write starts.
                await Task.Delay(1000);

                if (_destroyer.IsDisposed)
                {
                    return false;
                }

                var dictData = CalibrationInfos
                    .Select(info => new Tuple<int, StreamUtils.DataType, object>(
                            info.CalibrationBleCode,
                            StreamUtils.DataType.U_16_INT,
                            zero ? 0 : info.GetOffsetForBle()
                        )
                    ).ToList();

                // Keyed by calibration register code; two infos sharing a code make Add throw
                // ArgumentException, which the catch below rethrows.
                var dictionary = new Dictionary<int, KeyValuePair<StreamUtils.DataType, object>>();
                foreach (var tuple in dictData)
                {
                    dictionary.Add(
                        tuple.Item1,
                        new KeyValuePair<StreamUtils.DataType, object>(tuple.Item2, tuple.Item3)
                    );
                }

                await _bleDevice.SetProperties(
                    dictionary,
                    _writeToken.Token
                );
                await Task.Delay(2000);

                _temperatureReadingToken.Dispose();
                _temperatureReadingToken = new CancellationTokenSource();
                _temperatureReadingTimer.Start();
            }
            catch (Exception e)
            {
                if (e is ObjectDisposedException)
                {
                    return false;
                }

                if (e is MessageTimeoutException || e is BleException)
                {
                    LogHelper.E(Tag, $"Timeout exception {e.Message}");
                    return false;
                }

                throw;
            }

            return true;
        }

        /// <summary>
        /// Sends each offset to the server as a JSON Patch replace on the alarm's CALIBRATION_VALUE
        /// parameter, using the same converted tenths sent to the device. Every source is tried
        /// even after a failure, and the result is true only if all succeed. For example, with
        /// three sources where the second fails, the third is still sent and false is returned.
        /// </summary>
        private async Task<bool> SendOffsets()
        {
            // send offsets to server
            var ok = true;
            foreach (var info in CalibrationInfos)
            {
                var jsonPatches = new JsonPatch
                {
                    list = new List<JsonPatchValue>
                    {
                        new(
                            JsonPatchValue.OpType.REPLACE,
                            "/alarms/params/CALIBRATION_VALUE",
                            info.GetOffsetForBle()
                        )
                    }
                };
                var res = await ApiRepository.UpdateAlarmConfiguration(
                    _process.DeviceCore.guid,
                    info.SourceGuid,
                    jsonPatches,
                    true
                );

                ok &= res.Error == null;
            }

            return ok;
        }

        /// <summary>
        /// Writes the user's offsets to the device, retrying every 2 seconds, then saves them on
        /// the server; the returned value reflects only the server save. A BLE or connection error
        /// triggers reconnection and a second full attempt, and exceptions from that attempt are
        /// not caught here.
        /// </summary>
        public async Task<bool> SendData()
        {
            var ok = false;
            try
            {
                // Renewed because a failed temperature read leaves the previous write token
                // cancelled.
                _writeToken.Dispose();
                _writeToken = new CancellationTokenSource();
                while (!ok)
                {
                    ok = await WriteOffsets();
                    if (!ok) { await Task.Delay(2000); }
                }

                ok = await SendOffsets();
            }
            catch (Exception e)
            {
                if (e is BleException || e is DeviceConnectionException)
                {
                    LogHelper.E(Tag, $"Error writing user's offsets: {e.Message}");

                    await RecoverConnection();

                    ok = false;
                    while (!ok)
                    {
                        ok = await WriteOffsets();
                        if (!ok) { await Task.Delay(2000); }
                    }

                    ok = await SendOffsets();
                }
                else
                {
                    throw;
                }
            }

            return ok;
        }

        #endregion
    }
}

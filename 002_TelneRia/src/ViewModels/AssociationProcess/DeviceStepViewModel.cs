using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Bluetooth;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.Filters;
using Telneria.Pages.AssociationProcess.DeviceStep;
using Telneria.Pages.AssociationProcess.DeviceStep.Reclaim;
using Telneria.Services.Data.RestApi;

namespace Telneria.ViewModels.AssociationProcess
{
    /// <summary>
    /// First step of the association process: lists the devices found nearby over BLE that the
    /// back-end knows, and hands the chosen device (or one searched or reclaimed) to the process.
    /// </summary>
    public class DeviceStepViewModel : BaseViewModel, IResultHandler<TelemetryDevice>
    {
        public static string TAG = nameof(DeviceStepViewModel);

        /// <summary>
        /// Devices of the back-end matched to the BLE board ids seen so far, by board id.
        /// </summary>
        private readonly Dictionary<uint, TelemetryDevice> knownDevices = new Dictionary<uint, TelemetryDevice>();

        /// <summary>
        /// Board ids already looked up (found or not), so each one is asked for once.
        /// </summary>
        private readonly HashSet<uint> requestedIds = new HashSet<uint>();

        /// <summary>
        /// Board ids in view at the last scan report.
        /// </summary>
        private HashSet<uint> nearbyIds = new HashSet<uint>();

        private IDisposable scanSubscription;
        private bool _isRefreshing;
        private bool _showUninstalledDevices;
        private bool _isClickEnabled = true;

        public DeviceStepViewModel(AssociationProcessViewModel process)
        {
            Process = process;
            DevicesList = new ObservableCollection<TelemetryDevice>();
            // Only the default mode lists the nearby devices; its page starts the scan on appearing.
            if (process.mode == AssociationProcessViewModel.Mode.DEFAULT)
            {
                StartListening();
            }
        }

        public AssociationProcessViewModel Process { get; set; }

        /// <summary>
        /// The device chosen for the association.
        /// </summary>
        public TelemetryDevice Device { get; set; }

        public ObservableCollection<TelemetryDevice> DevicesList { get; set; }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetValue(ref _isRefreshing, value);
        }

        /// <summary>
        /// When on, only the nearby devices not yet associated to real equipment are listed.
        /// </summary>
        public bool ShowUninstalledDevices
        {
            get => _showUninstalledDevices;
            set
            {
                SetValue(ref _showUninstalledDevices, value);
                RebuildList();
            }
        }

        public TelemetryDevice GetResult() => Device;

        /// <summary>
        /// Stores the chosen device and moves the process to the next step.
        /// </summary>
        public async Task SetResult(TelemetryDevice result)
        {
            if (result == null)
            {
                return;
            }

            Device = result;
            // The scan stops while the later steps connect; the list keeps listening, so coming
            // back to the page (which scans again) refreshes it.
            await BleManager.Instance.StopScan();
            await Process.Next(TAG);
        }

        /// <summary>
        /// Starts listening to the BLE scan reports; the page starts the scan itself.
        /// </summary>
        public void StartListening()
        {
            if (scanSubscription != null)
            {
                return;
            }

            IsRefreshing = true;
            scanSubscription = BleManager.Instance.ScanHandler.Subscribe(scan => OnScan(scan));
            OnScan(new BleScan(BleManager.Instance.Devices, Array.Empty<BleDevice>()));
        }

        /// <summary>
        /// Stops the BLE scan and the listening to its reports (the process is closing).
        /// </summary>
        public void StopScan()
        {
            scanSubscription?.Dispose();
            scanSubscription = null;
            IsRefreshing = false;
            BleManager.Instance.StopScan();
        }

        private async void OnScan(BleScan scan)
        {
            nearbyIds = new HashSet<uint>(scan.Found.Select(d => d.IdDevice));
            RebuildList();

            foreach (var idDevice in nearbyIds.ToList())
            {
                if (requestedIds.Add(idDevice))
                {
                    await LookUpDevice(idDevice);
                }
            }
        }

        /// <summary>
        /// Asks the back-end for the device whose board id is idDevice (its code carries the id).
        /// </summary>
        private async Task LookUpDevice(uint idDevice)
        {
            var response = await ApiRepository.GetDevices(new DevicesFilter { code = idDevice.ToString(), offset = 0, limit = 40 });
            if (response.Response == null)
            {
                // A failed request may be retried at the next scan report.
                requestedIds.Remove(idDevice);
                return;
            }

            var device = response.Response.list.FirstOrDefault(d => d.Core != null && (uint)d.Core.idDevice == idDevice);
            if (device != null)
            {
                knownDevices[idDevice] = device;
                RebuildList();
            }
        }

        /// <summary>
        /// Lists the known devices in view, nearest signal order kept from the scan, filtered by
        /// ShowUninstalledDevices.
        /// </summary>
        private void RebuildList()
        {
            var shown = nearbyIds
                .Where(id => knownDevices.ContainsKey(id))
                .Select(id => knownDevices[id])
                .Where(d => !ShowUninstalledDevices || !d.IsInstalled() || d.ConnectedToOnlyDummyEquipments)
                .ToList();

            foreach (var device in DevicesList.ToList())
            {
                if (!shown.Contains(device))
                {
                    DevicesList.Remove(device);
                }
            }

            foreach (var device in shown)
            {
                if (!DevicesList.Contains(device))
                {
                    DevicesList.Add(device);
                }
            }
        }

        /// <summary>
        /// A device of another owner is taken only after the user confirms.
        /// </summary>
        public async Task OnDeviceTapped(TelemetryDevice device)
        {
            if (device == null || !_isClickEnabled)
            {
                return;
            }

            _isClickEnabled = false;
            bool proceed = true;
            if (device.BelongsToAnotherUser)
            {
                proceed = await App.NavigationService.GetCurrentPage().DisplayAlert(
                    TranslationHelper.Translate("generic_warning"),
                    device.BelongsTo,
                    CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_proceed_association")),
                    CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_no")));
            }

            if (proceed)
            {
                await SetResult(device);
            }

            _isClickEnabled = true;
        }

        /// <summary>
        /// Opens the search of a device by code or QR.
        /// </summary>
        public async void SearchDevice()
        {
            await App.NavigationService.NavigateAsync(new SearchDeviceStepPage(this), true);
        }

        /// <summary>
        /// Opens the claim of a device by code and PIN.
        /// </summary>
        public async void AddDevice()
        {
            await App.NavigationService.NavigateAsync(new ReclaimStepPage(this), true);
        }
    }
}

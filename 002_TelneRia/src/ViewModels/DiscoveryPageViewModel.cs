using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Bluetooth;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.Filters;
using Telneria.Pages.Discovery;
using Telneria.Pages.Equipment;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Permissions;
using Telneria.ViewModels.AssociationProcess;
using Xamarin.Forms;

namespace Telneria.ViewModels
{
    /// <summary>
    /// The equipment discovery radar: scans over BLE for the boards nearby and shows each one the
    /// back-end knows (matched by board id), with the equipment it is installed on, if any.
    /// </summary>
    public class DiscoveryPageViewModel : StatedUiElement
    {
        /// <summary>How many devices a look-up by board id asks for (the id is part of the device code).</summary>
        private const int LOOK_UP_LIMIT = 40;

        /// <summary>Devices of the back-end matched to the board ids seen so far, by board id.</summary>
        private readonly Dictionary<uint, TelemetryDevice> knownDevices = new Dictionary<uint, TelemetryDevice>();

        /// <summary>Board ids already looked up (found or not), so each one is asked for once.</summary>
        private readonly HashSet<uint> requestedIds = new HashSet<uint>();

        /// <summary>Board ids in view at the last scan report, in the order the scan gave them.</summary>
        private List<uint> nearbyIds = new List<uint>();

        private bool _isRefreshing;
        private bool _isClickEnabled = true;

        /// <summary>The page showing this radar.</summary>
        public Page _pageBuilder;

        /// <summary>The running scan: disposing it stops listening and scanning.</summary>
        public IDisposable bleScan;

        public DiscoveryPageViewModel()
        {
            TelemetryDeviceAndTelemetryDeviceInstallationList =
                new ObservableCollection<TelemetryDeviceAndTelemetryDeviceInstallation>();
        }

        public ObservableCollection<TelemetryDeviceAndTelemetryDeviceInstallation> TelemetryDeviceAndTelemetryDeviceInstallationList { get; }

        /// <summary>True until the devices in view are first listed.</summary>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetValue(ref _isRefreshing, value);
        }

        /// <summary>
        /// Forgets what was found and lists again the devices the last scan saw, asking the
        /// back-end afresh for each.
        /// </summary>
        public async Task ForceRefresh()
        {
            IsRefreshing = true;
            SetLoading();

            knownDevices.Clear();
            requestedIds.Clear();
            TelemetryDeviceAndTelemetryDeviceInstallationList.Clear();

            nearbyIds = BleManager.Instance.Devices.Select(d => d.IdDevice).Distinct().ToList();
            foreach (var idDevice in nearbyIds.ToList())
            {
                await LookUpDevice(idDevice);
            }

            RebuildList();
            SetSuccess();
            // With nothing in view yet, the page keeps showing that it is searching.
            IsRefreshing = TelemetryDeviceAndTelemetryDeviceInstallationList.Count == 0;
        }

        /// <summary>
        /// Starts the BLE scan and listens to its reports; the page disposes bleScan when it
        /// disappears.
        /// </summary>
        public void StartSearchingDevice()
        {
            bleScan?.Dispose();

            var subscription = BleManager.Instance.ScanHandler.Subscribe(scan => OnScan(scan));
            bleScan = new CompositeDisposable(subscription, Disposable.Create(() => BleManager.Instance.StopScan()));
            _ = BleManager.Instance.Scan(BleScanConfig.FAST);
        }

        private async void OnScan(BleScan scan)
        {
            nearbyIds = scan.Found.Select(d => d.IdDevice).Distinct().ToList();
            RebuildList();

            foreach (var idDevice in nearbyIds.ToList())
            {
                if (requestedIds.Add(idDevice))
                {
                    await LookUpDevice(idDevice);
                    RebuildList();
                }
            }

            // With nothing (left) in view, the page shows again that it is searching.
            IsRefreshing = TelemetryDeviceAndTelemetryDeviceInstallationList.Count == 0;
        }

        /// <summary>Asks the back-end for the device whose board id is idDevice.</summary>
        private async Task LookUpDevice(uint idDevice)
        {
            requestedIds.Add(idDevice);
            var response = await ApiRepository.GetDevices(new DevicesFilter
            {
                code = idDevice.ToString(),
                offset = 0,
                limit = LOOK_UP_LIMIT
            });

            if (response.Response == null)
            {
                // A failed request may be retried at the next scan report.
                requestedIds.Remove(idDevice);
                return;
            }

            var device = response.Response.list.FirstOrDefault(d => d.Core != null && (uint) d.Core.idDevice == idDevice);
            if (device != null)
            {
                knownDevices[idDevice] = device;
            }
        }

        /// <summary>Lists the known devices in view, in scan order.</summary>
        private void RebuildList()
        {
            var shown = nearbyIds
                .Where(id => knownDevices.ContainsKey(id))
                .Select(id => knownDevices[id])
                .ToList();

            foreach (var item in TelemetryDeviceAndTelemetryDeviceInstallationList.ToList())
            {
                if (!shown.Contains(item.TelemetryDeviceField))
                {
                    TelemetryDeviceAndTelemetryDeviceInstallationList.Remove(item);
                }
            }

            for (var i = 0; i < shown.Count; i++)
            {
                var index = TelemetryDeviceAndTelemetryDeviceInstallationList
                    .Select(item => item.TelemetryDeviceField)
                    .ToList()
                    .IndexOf(shown[i]);
                if (index == -1)
                {
                    TelemetryDeviceAndTelemetryDeviceInstallationList.Insert(i,
                        new TelemetryDeviceAndTelemetryDeviceInstallation(shown[i]));
                }
                else if (index != i)
                {
                    TelemetryDeviceAndTelemetryDeviceInstallationList.Move(index, i);
                }
            }
        }

        /// <summary>
        /// An installed device opens its equipment; one not installed (or only on dummy equipment)
        /// starts the association, for users allowed to associate.
        /// </summary>
        public async void OnDeviceTapped(TelemetryDeviceAndTelemetryDeviceInstallation item)
        {
            if (item == null || !_isClickEnabled)
            {
                return;
            }

            _isClickEnabled = false;
            try
            {
                if (item.IsNotDeviceInstallationsEmpty)
                {
                    await App.NavigationService.NavigateAsync(
                        new EquipmentTabbedPage(item.TelemetryDeviceInstallationField.equipment.guid));
                }
                else if (item.TelemetryDeviceField.HasPermissionForAssociationTelemetryDevice)
                {
                    await ProceedWithIntallation(item.TelemetryDeviceField);
                }
            }
            finally
            {
                _isClickEnabled = true;
            }
        }

        /// <summary>Opens the search of all equipment and unassociated devices by code.</summary>
        public async void SearchDevice()
        {
            await App.NavigationService.NavigateAsync(new AllEquipmentPage(this));
        }

        /// <summary>Opens the equipment registered near the phone.</summary>
        public async void NearestEquipment()
        {
            await App.NavigationService.NavigateAsync(new NearbyEquipmentPage(this));
        }

        /// <summary>
        /// Starts the association of the device to an equipment (the process connects to it, so
        /// the radar's scan stops first). Users without the association permission are told so.
        /// </summary>
        public async Task ProceedWithIntallation(TelemetryDevice device)
        {
            if (device == null)
            {
                return;
            }

            if (!PermissionsService.Devices.HasPermissionForAssociation)
            {
                await App.NavigationService.GetCurrentPage().DisplayAlert(
                    TranslationHelper.Translate("generic_device_unassociated"),
                    TranslationHelper.Translate("generic_no_permission_for_association"),
                    CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_ok")));
                return;
            }

            bleScan?.Dispose();
            bleScan = null;
            await BleManager.Instance.StopScan();

            new AssociationProcessViewModel(AssociationProcessViewModel.Mode.DEVICE_ON, device);
        }

        /// <summary>
        /// A device found nearby and, when it is installed on a real (not dummy) equipment, that
        /// installation.
        /// </summary>
        public class TelemetryDeviceAndTelemetryDeviceInstallation
        {
            public TelemetryDeviceAndTelemetryDeviceInstallation(TelemetryDevice device)
            {
                TelemetryDeviceField = device;
                TelemetryDeviceInstallationField = device.DeviceInstallations?
                    .FirstOrDefault(installation => installation.equipment != null &&
                                                    (installation.equipment.model == null || !installation.equipment.model.dummy));
            }

            public TelemetryDevice TelemetryDeviceField { get; }

            public TelemetryDeviceInstallation TelemetryDeviceInstallationField { get; }

            public bool IsDeviceInstallationsEmpty => TelemetryDeviceInstallationField == null;

            public bool IsNotDeviceInstallationsEmpty => !IsDeviceInstallationsEmpty;
        }
    }
}

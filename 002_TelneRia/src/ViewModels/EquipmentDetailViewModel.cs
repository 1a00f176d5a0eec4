/*
 * Loads one piece of equipment by its identifier for a tabbed detail page and exposes it, with
 * state flags, to the page's bindings. LoadEquipment fetches the equipment, then its telemetry
 * device when it has one, and builds or refreshes the cloud and live child view models using the
 * plant's time zone. The live child gets a callback that switches the owning page to its data tab.
 * A failed request only sets HasError and leaves data from an earlier load in place, and Destroy
 * releases the subscriptions collected in Destroyer.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Xamarin.Forms;
using DynamicData;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Pages.Equipment;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.ViewModels
{
    public class EquipmentDetailViewModel : StatedUiElement
    {
        private Equipment _equipment;

        private EquipmentCloudViewModel _equipmentCloudViewModel;
        private EquipmentLiveViewModel _equipmentLiveViewModel;
        private bool _equipmentLoaded;
        private string _error;
        private bool _hasError;
        private bool _isActivityIndicatorRun;
        private readonly EquipmentTabbedPage _page;
        /// <summary>
        /// Holds subscriptions tied to the page's lifetime; Destroy disposes them all and puts a
        /// new empty set in its place.
        /// </summary>
        public CompositeDisposable Destroyer { get; private set; }

        public EquipmentDetailViewModel(string guid, EquipmentTabbedPage page)
        {
            Guid = guid;
            _page = page;
            Destroyer = new CompositeDisposable();
        }

        private string Guid { get; }

        public TelemetryDevice TelemetryDevice { get; private set; }

        public Equipment Equipment
        {
            get => _equipment;
            set
            {
                SetValue(ref _equipment, value);
                // HasTelemetryDevice is computed from Equipment, so bindings must be told it
                // changed whenever Equipment is replaced.
                OnPropertyChanged(nameof(HasTelemetryDevice));
            }
        }

        public bool HasTelemetryDevice => Equipment != null && Equipment.HasTelemetryDevice();

        public bool EquipmentLoaded
        {
            get => _equipmentLoaded;
            set => SetValue(ref _equipmentLoaded, value);
        }

        public bool HasError
        {
            get => _hasError;
            set
            {
                _hasError = value;
                OnPropertyChanged(nameof(HasError));
            }
        }

        public string Error
        {
            get { return _error; }
            set
            {
                SetValue(ref _error, value);
                OnPropertyChanged(nameof(Error));
            }
        }


        public EquipmentCloudViewModel EquipmentCloudViewModel
        {
            get => _equipmentCloudViewModel;
            set => SetValue(ref _equipmentCloudViewModel, value);
        }

        public EquipmentLiveViewModel EquipmentLiveViewModel
        {
            get => _equipmentLiveViewModel;
            set => SetValue(ref _equipmentLiveViewModel, value);
        }


        /// <summary>
        /// Returns false and sets HasError when the equipment request fails, before anything is
        /// assigned; otherwise fills Equipment, TelemetryDevice and both child view models and
        /// returns true, and only this path reaches SetSuccess.
        /// </summary>
        public async Task<bool> LoadEquipment()
        {
            SetLoading();

            var equipmentResponse = await ApiRepository.GetEquipment(Guid);
            if (equipmentResponse.Error != null)
            {
                OnConnectionError(equipmentResponse.Error);
                return false;
            }
            else
            {
                HasError = false;
            }

            Equipment = equipmentResponse.Response;
            // The device request is made only when the equipment reports a device; otherwise a
            // device left over from an earlier load is cleared.
            if (Equipment.HasTelemetryDevice())
            {
                TelemetryDevice = (await ApiRepository.GetDeviceByGuid(Equipment.GetTelemetryDeviceCore().guid))
                    .Response;
            }
            else
            {
                TelemetryDevice = null;
            }

            // The first load creates the child view models, and later loads reload the existing
            // instances instead. FindSystemTimeZoneById throws when the plant's timezone name is
            // not a known system zone id, and that exception escapes LoadEquipment.
            if (EquipmentCloudViewModel == null)
            {
                EquipmentCloudViewModel =
                    new EquipmentCloudViewModel(Equipment, TimeZoneInfo.FindSystemTimeZoneById(Equipment.equipmentInstallation.plant.location.timezoneName));
            }
            else
            {
                EquipmentCloudViewModel.reload(Equipment, TimeZoneInfo.FindSystemTimeZoneById(Equipment.equipmentInstallation.plant.location.timezoneName));
            }

            if (EquipmentLiveViewModel == null)
            {
                EquipmentLiveViewModel = new EquipmentLiveViewModel(Equipment, GoToDataTab);
            }
            else
            {
                EquipmentLiveViewModel.reload(Equipment);
            }

            // EquipmentLoaded is set only here, so it stays false until the first successful load
            // and is not reset by a later failure.
            EquipmentLoaded = true;
            SetSuccess();

            return true;
        }

        private void OnConnectionError(ApiError err)
        {
            HasError = true;
        }


        private void GoToDataTab(int index)
        {
            _page.GoToDataTab(index);
        }

        public void KeepConnection()
        {
            // EquipmentLiveViewModel exists only after a successful LoadEquipment, so this must
            // not be called before that.
            EquipmentLiveViewModel.KeepConnection();
        }

        //
        // metodo chamado quando a tela esta sendo destruida
        //
        public void Destroy()
        {
            // A disposed CompositeDisposable disposes anything added to it afterwards at once, so
            // a fresh one is created for subscriptions made after Destroy.
            Destroyer.Dispose();
            Destroyer = new CompositeDisposable();
        }
    }
}

/*
 * Backs an edit form for an equipment's name, customer code, manufacturer code and address. The
 * constructor fills the fields from the equipment that the communicator returns and builds a
 * static map URL from the plant's coordinates. PatchChanges compares each field with that
 * equipment and gathers the differing ones into a single JSON Patch of replace operations, which
 * it sends through ApiRepository.UpdateEquipment. On success the communicator reloads the page, on
 * failure the API message goes to Error, and with nothing to send the view navigates back.
 */
using System;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.ViewModels.EquipmentPageVM.Tabs
{
    public class EquipmentInfoTabViewModel : BaseViewModel
    {
        private readonly IEquipmentTabPageCommunicator _communicator;

        public EquipmentInfoTabViewModel(IEquipmentTabPageCommunicator communicator)
        {
            _communicator = communicator;
            // _communicator must already be assigned, because Equipment reads through it. The
            // installation, plant, location, address and geoPosition chain must be non-null, or
            // construction throws NullReferenceException.
            EqName = Equipment.core.name ?? "";
            EqCode = Equipment.core.customerCode?.code ?? "";
            EqManufacturerCode = Equipment.core.manufacturerCode?.code ?? "";
            Address = Equipment.equipmentInstallation.plant.location.address.fullAddress;

            SetMapSource(Equipment.equipmentInstallation.plant.location.geoPosition.latitude, Equipment.equipmentInstallation.plant.location.geoPosition.longitude);
        }

        string _error = string.Empty;
        public string Error
        {
            get => _error;
            set
            {
                SetValue(ref _error, value);
                // HasError is computed from _error, so it needs its own notification each time
                // Error changes.
                OnPropertyChanged(nameof(HasError));
            }
        }

        public bool HasError => !_error.Equals(string.Empty);

        bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetValue(ref _isRefreshing, value);
        }

        string _eqName = string.Empty;
        public string EqName
        {
            get => _eqName;
            set => SetValue(ref _eqName, value);
        }

        string _eqCode = string.Empty;
        public string EqCode
        {
            get => _eqCode;
            set => SetValue(ref _eqCode, value);
        }

        string _eqManufacturerCode = string.Empty;
        public string EqManufacturerCode
        {
            get => _eqManufacturerCode; 
            set => SetValue(ref _eqManufacturerCode, value);
        }

        string _address = string.Empty;
        public string Address
        {
            get => _address;
            set => SetValue(ref _address, value);
        }

        string _addressError = string.Empty;
        public string AddressError
        {
            get => _addressError;
            set
            {
                SetValue(ref _addressError, value);
                // HasAddressError is computed, so it is notified here; null and empty both count
                // as no error.
                OnPropertyChanged(nameof(HasAddressError));
            }
        }

        public bool HasAddressError => !string.IsNullOrEmpty(_addressError);

        string _mapSource = string.Empty;
        public string MapSource
        {
            get => _mapSource;
            set => SetValue(ref _mapSource, value);
        }

        GeoPosition _position;
        public GeoPosition Position
        {
            get => _position;
            set => SetValue(ref _position, value);
        }

        /// <summary>
        /// Not cached: each access calls GetEquipment, so the HasToSend checks compare against
        /// whatever the communicator returns at that moment.
        /// </summary>
        public Equipment Equipment => _communicator.GetEquipment();

        public void SetMapSource(double lat, double lon)
        {
            // The template gets latitude and longitude twice, followed by the key, as format
            // arguments 0 to 4.
            MapSource = String.Format(GeolocationHelper.GMapsUrl.SQUARE_WITH_MARKER, lat, lon, lat, lon,
                GeolocationHelper.GMapsUrl.GOOGLE_STATIC_MAPS_KEY);
        }

        private bool HasToSendName()
        {
            // "-" counts as no value. Unlike the codes, the name is not compared with the stored
            // one, so any non-empty name other than "-" is sent even when unchanged.
            return !string.IsNullOrEmpty(EqName) && !EqName.Equals("-");
        }

        private bool HasToSendCustomerCode()
        {
            // Sent only when the code is non-empty, is not "-", and differs from the stored code.
            // If no code is stored, for example stored null and EqCode "A1", the code is sent.
            return !string.IsNullOrEmpty(EqCode) 
                   && !EqCode.Equals("-")
                && (Equipment.core.customerCode == null || !EqCode.Equals(Equipment.core.customerCode.code));
        }

        private bool HasToSendManufacturerCode()
        {
            return !string.IsNullOrEmpty(EqManufacturerCode)
                && !EqManufacturerCode.Equals("-")
                && (Equipment.core.manufacturerCode == null || !EqManufacturerCode.Equals(Equipment.core.manufacturerCode.code));
        }

        private bool HasToSendAddress()
        {
            // Sent only when no address error is set and the text differs from the stored
            // fullAddress.
            return !HasAddressError && !Address.Equals(Equipment.equipmentInstallation.plant.location.address.fullAddress);
        }

        public async void PatchChanges()
        {
            // IsRefreshing stays true across the whole patch or navigation and is cleared at the
            // end.
            IsRefreshing = true;

            JsonPatch jsonPatch = new JsonPatch();

            // hasChanges records whether any operation was added, which selects between sending
            // the patch and going back.
            bool hasChanges = false;

            if (HasToSendName())
            {
                jsonPatch.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/core/name", EqName));
                hasChanges = true;
            }

            if (HasToSendCustomerCode())
            {
                // The customer code is wrapped with true as its second argument and the
                // manufacturer code with false.
                Code code = new Code(EqCode, true);
                jsonPatch.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/core/customerCode", code));
                hasChanges = true;
            }

            if (HasToSendManufacturerCode())
            {
                Code code = new Code(EqManufacturerCode, false);
                jsonPatch.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/core/manufacturerCode", code));
                hasChanges = true;
            }

            if (HasToSendAddress())
            {
                jsonPatch.list.Add(new JsonPatchValue(JsonPatchValue.OpType.REPLACE, "/equipmentInstallation/plant/location/address/fullAddress", Address));
                hasChanges = true;
            }

            if (hasChanges)
            {
                // Every collected operation goes in one request, addressed by the equipment guid.
                var response = await ApiRepository.UpdateEquipment(Equipment.core.guid, jsonPatch);
                // A non-null Response counts as success and triggers a full reload. Otherwise,
                // ManageError expects response.Error and its parsedError to be non-null.
                if (response.Response != null)
                {
                    _communicator.ReloadPage();
                }
                else
                {
                    ManageError(response.Error);
                }
            }
            else
            {
                await App.NavigationService.GoBack(1u, true);
            }
            IsRefreshing = false;
        }

        private void ManageError(ApiError respError)
        {
            Error = respError.parsedError.message;
        }
    }
}

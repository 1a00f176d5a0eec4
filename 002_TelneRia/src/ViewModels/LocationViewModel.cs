/*
 * Backs both the location list screen and the single-location detail and edit screen, and the
 * constructor picks the mode. In list mode it pages locations from ApiRepository.GetLocations into
 * LocationList using the mutable _locFilter. In detail mode it keeps editable values for one
 * Location's address, position, email and phone, and sends only the changed fields as a
 * LocationPatch. List loads carry an id from getRequestId, and a response that arrives after a
 * newer request is dropped. The list opens detail pages with callbacks that replace or remove the
 * edited entry, and the detail side reports back through OnLocationUpdated and OnLocationDeleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DynamicData.Binding;
using Newtonsoft.Json;
using Telneria.Annotations;
using Telneria.Helpers;
using Telneria.Models;
using Telneria.Models.Api;
using Telneria.Models.Api.LocationsModels;
using Telneria.Models.Api.LocationsModels.LocationFilter;
using Telneria.Pages.Locations;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Location = Telneria.Models.Api.LocationsModels.Location;

namespace Telneria.ViewModels {
    public class LocationViewModel : BaseViewModel {
        /// <summary>
        /// Rows asked for per page, and also the step by which _locFilter.offset grows after each
        /// loaded page, so offsets run 0, 40, 80.
        /// </summary>
        private const int PageSize = 40;

        private string
            _error = string.Empty,
            _locationAddressError = string.Empty,
            _locationEmail = string.Empty,
            _locationEmailError = string.Empty,
            _locationPhone = string.Empty,
            _locationPhoneError = string.Empty;

        /// <summary>
        /// Query sent with every list request. ReloadList resets its paging, NextListPage advances
        /// it, and SetFilterAndUpdateLocations replaces the whole object.
        /// </summary>
        public LocationFilter.Map _locFilter = new LocationFilter.Map();
        private bool _canLoadMore;
        private ObservableCollection<Country> _countrycode;
        private bool _hasError;
        private bool _isRefreshing;
        private Location _location;
        private Address _locationAddress;
        private ObservableCollection<Location> _locationList;
        private GeoPosition _locationPosition;
        private int _locationsNumber;
        private LocationMapViewModel _mapViewModel;
        private string _mapSource = string.Empty;
        private string _prefixPhone = string.Empty;
        private int? _selectedIndexCountry;
        /// <summary>
        /// Id of the newest list request; NextListPage compares its own id with this and discards
        /// its response if they differ.
        /// </summary>
        protected int lastRequestId;
        /// <summary>
        /// Callbacks run in detail mode after a successful delete or update; the first constructor
        /// puts no-op handlers here when null is passed.
        /// </summary>
        public Action<Location> OnLocationDeleted;
        public Action<Location> OnLocationUpdated;

        /// <summary>
        /// Detail-mode constructor for callers that must hear about changes; null callbacks become
        /// no-ops, so later calls need no null checks.
        /// </summary>
        public LocationViewModel(Location location, Action<Location> onLocationDeleted,
            Action<Location> onLocationUpdated) {
            OnLocationDeleted = onLocationDeleted ?? Default_onLocationDeleted;
            OnLocationUpdated = onLocationUpdated ?? Default_onLocationUpdated;
            InitDetailMode(location);
        }

        /// <summary>
        /// A null location selects list mode: the first page of locations with a telemetry device
        /// is requested at once, under a fresh request id and without awaiting. Any other location
        /// selects detail mode and leaves both callbacks unset.
        /// </summary>
        public LocationViewModel([CanBeNull] Location location) {
            if (location == null) {
                LocationList = new ObservableCollection<Location>();
                MapViewModel = new LocationMapViewModel();
                _locFilter.withDevice = true;
                ReloadList(getRequestId());
            } else {
                InitDetailMode(location);
            }
        }

        /// <summary>
        /// Creates only an empty list; no request is made and _locFilter keeps its defaults.
        /// </summary>
        public LocationViewModel() {
            LocationList = new ObservableCollection<Location>();
        }

        public Command UpdateLocationInfoCommand { get; set; }


        public bool HasLocationAddressError => !string.IsNullOrEmpty(_locationAddressError);

        public int? SelectedIndexCountry {
            get => _selectedIndexCountry;
            set {
                _selectedIndexCountry = value;
                OnPropertyChanged("SelectedIndexCountry");
            }
        }

        public string MapSource {
            get => _mapSource;
            set {
                _mapSource = value;
                OnPropertyChanged("MapSource");
            }
        }

        /// <summary>
        /// Setting a location also resets the editable address, position and email from it, so the
        /// value and its core address and geoPosition must be non-null. The address and position
        /// are taken through Clone, and BuildLocationPatchAndCheckErrors compares them with the
        /// originals on _location to choose the fields to send. The phone is not set here;
        /// CountryCodeListUpdate fills it.
        /// </summary>
        public Location Location {
            get => _location;
            set {
                _location = value;
                OnPropertyChanged("Location");
                LocationAddress = (Address) value.core.address.Clone();
                LocationPosition = (GeoPosition) value.core.geoPosition.Clone();
                LocationEmail = value.core.email ?? string.Empty;
            }
        }

        public Address LocationAddress {
            get => _locationAddress;
            set {
                SetValue(ref _locationAddress, value);
                OnPropertyChanged("LocationAddress");
            }
        }

        /// <summary>
        /// Also raises HasLocationAddressError, because that property is computed from this field
        /// and has no setter of its own.
        /// </summary>
        public string LocationAddressError {
            get => _locationAddressError;
            set {
                SetValue(ref _locationAddressError, value);
                OnPropertyChanged("HasLocationAddressError");
            }
        }

        /// <summary>
        /// Phone without its country prefix; the prefix is held by SelectedIndexCountry and is
        /// joined back on when the patch is built.
        /// </summary>
        public string LocationPhone {
            get => _locationPhone;
            set {
                SetValue(ref _locationPhone, value);
                OnPropertyChanged("HasPhone");
            }
        }

        public string LocationPhoneError {
            get => _locationPhoneError;
            set {
                SetValue(ref _locationPhoneError, value);
                OnPropertyChanged("HasLocationPhoneError");
            }
        }

        public bool HasLocationPhoneError => !string.IsNullOrEmpty(_locationPhoneError);

        public string LocationEmail {
            get => _locationEmail;
            set {
                SetValue(ref _locationEmail, value);
                OnPropertyChanged("HasEmail");
            }
        }

        public string LocationEmailError {
            get => _locationEmailError;
            set {
                SetValue(ref _locationEmailError, value);
                OnPropertyChanged("HasLocationEmailError");
            }
        }

        public bool HasLocationEmailError => !string.IsNullOrEmpty(_locationEmailError);

        public GeoPosition LocationPosition {
            get => _locationPosition;
            set {
                _locationPosition = value;
                OnPropertyChanged("LocationPosition");
            }
        }

        public bool HasPhone => !string.IsNullOrEmpty(LocationPhone);

        public bool HasEmail => !string.IsNullOrEmpty(LocationEmail);

        public bool IsRefreshing {
            get => _isRefreshing;
            set => SetValue(ref _isRefreshing, value);
        }

        public bool CanLoadMore {
            get => _canLoadMore;
            set => SetValue(ref _canLoadMore, value);
        }

        public bool HasError {
            get => _hasError;
            set {
                _hasError = value;
                OnPropertyChanged("HasError");
            }
        }

        public string Error {
            get => _error;
            set {
                SetValue(ref _error, value);
                OnPropertyChanged("HasError");
            }
        }


        public ObservableCollection<Location> LocationList {
            get => _locationList;
            set {
                _locationList = value;
                OnPropertyChanged("LocationList");
            }
        }

        /// <summary>
        /// Total reported by the server for the last loaded page, not the count of LocationList,
        /// which can be smaller after owner filtering and LocationsToHide.
        /// </summary>
        public int LocationsNumber {
            get => _locationsNumber;
            private set {
                _locationsNumber = value;
                OnPropertyChanged("LocationsNumber");
            }
        }

        public LocationMapViewModel MapViewModel {
            get => _mapViewModel;
            private set {
                _mapViewModel = value;
                OnPropertyChanged("MapViewModel");
            }
        }

        /// <summary>
        /// Location cores that NextListPage leaves out of the list; they are matched with
        /// List.Contains, so by LocationCore equality.
        /// </summary>
        public List<LocationCore> LocationsToHide { get; set; }

        public ObservableCollection<Country> CountryCodeList {
            get => _countrycode;
            set {
                _countrycode = value;
                OnPropertyChanged("CountryCodeList");
            }
        }

        /// <summary>
        /// Rebuilds the country code picker from the embedded JSON and splits the current
        /// location's phone number into a prefix and a local part. A number without '+' is taken
        /// whole. With '+', the longest contained code wins and that many leading characters are
        /// cut off: for +39123456 with codes +3 and +39, the phone becomes 123456 and the index of
        /// +39 is selected. If the resource can't be read, the list stays empty and the phone
        /// fields are left as they were.
        /// </summary>
        public void CountryCodeListUpdate() {
            CountryCodeList = new ObservableCollection<Country>();
            var prefixCountries = ReadCountries();
            if (prefixCountries != null) {
                foreach (var p in prefixCountries.countries) {
                    // codevalue is the label shown in the picker, for example "+39 (name)".
                    var c = new Country {
                        code = p.code,
                        name = p.name,
                        codevalue = p.code + " (" + p.name + ")"
                    };
                    CountryCodeList.Add(c);
                }

                var max = 0;
                if (Location != null && Location.core.phoneNumber != null) {
                    if (Location.core.phoneNumber.IndexOf('+') == -1) {
                        LocationPhone = Location.core.phoneNumber;
                    }
                    else {
                        // Only a strictly longer match replaces the current one, so between codes
                        // of equal length the first one in list order is kept.
                        for (var i = 0; i < CountryCodeList.Count; i++)
                            if (Location.core.phoneNumber.Contains(CountryCodeList[i].code))
                                if (CountryCodeList[i].code.Length > max) {
                                    max = CountryCodeList[i].code.Length;
                                    LocationPhone = Location.core.phoneNumber.Substring(max);
                                    SelectedIndexCountry = i;
                                }
                    }
                }
                else {
                    // No location or no stored number, so the phone field is cleared.
                    LocationPhone = string.Empty;
                }
            }
        }


        /// <summary>
        /// Deserializes the embedded JSON resource into PrefixCountries. Any failure, including a
        /// missing resource (a null stream makes StreamReader throw), ends in the catch and returns
        /// null, and the exception message is discarded.
        /// </summary>
        public PrefixCountries ReadCountries() {
            try {
                var assembly = typeof(PrefixCountries).GetTypeInfo().Assembly;
                Stream stream = assembly.GetManifestResourceStream("Telneria.CountryCodeFileJson.json");
                using var reader = new StreamReader(stream);
                var json = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<PrefixCountries>(json);
            }
            catch (Exception e) {
                _ = e.Message;
            }

            return null;
        }

        private void Default_onLocationUpdated(Location l) {
        }

        private void Default_onLocationDeleted(Location l) {
        }

        /// <summary>
        /// Location is set first because its setter creates _locationPosition, which the map URL is
        /// then built from; the save command is wired last.
        /// </summary>
        private void InitDetailMode(Location location) {
            Location = location;
            SetMapSource(_locationPosition.latitude, LocationPosition.longitude);
            UpdateLocationInfoCommand = new Command(UpdateLocationInfo);
        }

        /// <summary>
        /// Saves the edited fields. A null patch means either a validation error is now shown, or
        /// nothing changed and the page has already gone back. Otherwise old errors are cleared and
        /// the API is called; on success Location is replaced with the server copy, the list is
        /// notified and the page closes. Being async void, callers can't await it or catch its
        /// exceptions.
        /// </summary>
        public async void UpdateLocationInfo() {
            LocationPatch locationPatch = BuildLocationPatchAndCheckErrors();
            if (locationPatch == null) return;

            //reset error
            ClearErrors();

            Error = string.Empty;
            IsRefreshing = true;
            var response = await ApiRepository.UpdateLocationInfo(_location.core.guid, locationPatch);

            if (response.Response != null) {
                IsRefreshing = false;
                // Reassigning Location also resets the editable values from the server response.
                Location = response.Response;
                OnLocationUpdated(Location);
                App.NavigationService.GoBack();
            }
            else {
                IsRefreshing = false;
                OnUpdateLocationError(response.Error);
            }
        }

        /// <summary>
        /// A geocoding failure is shown on the address field; every other error goes to the general
        /// Error text.
        /// </summary>
        private void OnUpdateLocationError(ApiError error) {
            if (error.isGeocalizzationFailed())
                LocationAddressError = TranslationHelper.Translate("generic_unable_to_find_the_address");
            else
                Error = TranslationHelper.Translate("generic_error");
        }

        public void ClearErrors() {
            Error = string.Empty;
            LocationAddressError = string.Empty;
            LocationEmailError = string.Empty;
            LocationPhoneError = string.Empty;
        }

        /// <summary>
        /// Validates address, then email, then phone, and stops at the first failure, setting only
        /// that field's error and returning null; an empty email or phone passes. Address and
        /// position join the patch only when they differ from the stored location, email when it
        /// changed or is empty, and number is always set. It also returns null, after navigating
        /// back, when IsEmpty reports nothing to send.
        /// </summary>
        public LocationPatch BuildLocationPatchAndCheckErrors() {
            var locPatch = new LocationPatch();
            if (LocationAddress.fullAddress.Equals(string.Empty)) {
                LocationAddressError = TranslationHelper.Translate("generic_unable_to_find_the_address");
                return null;
            }

            if (!CommonHelper.BIsValidEmail(LocationEmail) && !LocationEmail.Equals(string.Empty)) {
                LocationEmailError = TranslationHelper.Translate("example_mail_pattern");
                return null;
            }

            if (!CommonHelper.containsOnlyDigits(LocationPhone) && !LocationPhone.Equals(string.Empty)) {
                LocationPhoneError = TranslationHelper.Translate("generic_error_must_contain_only_digits");
                return null;
            }

            if (!LocationAddress.fullAddress.Equals(_location.core.address.fullAddress))
                locPatch.address = LocationAddress.fullAddress;

            if (!LocationEmail.Equals(_location.core.email) || LocationEmail.Equals(string.Empty))
                locPatch.email = LocationEmail;

            // A non-empty phone gets the selected country code in front, so code +39 and phone 123
            // give +39123. With no country selected the digits are sent as typed, and an empty
            // phone is sent as empty.
            if (!LocationPhone.Equals(string.Empty))
                locPatch.number = LocationPhone.Equals(string.Empty) || SelectedIndexCountry == null
                    ? LocationPhone
                    : CountryCodeList.ElementAt((int) SelectedIndexCountry).code + LocationPhone;
            else locPatch.number = LocationPhone;

            if (!LocationPosition.Equals(_location.core.geoPosition)) {
                locPatch.lat = LocationPosition.latitude;
                locPatch.lon = LocationPosition.longitude;
            }

            if (locPatch.IsEmpty()) {
                App.NavigationService.GoBack();
                return null;
            }

            return locPatch;
        }

        /// <summary>
        /// Restarts paging at offset 0 with PageSize rows and empties the list before fetching the
        /// first page.
        /// </summary>
        public async Task ReloadList(int requestId) {
            _locFilter.limit = PageSize;
            _locFilter.offset = 0;
            LocationList.Clear();

            await NextListPage(requestId);
        }


        /// <summary>
        /// Fetches the page at _locFilter.offset and appends the rows that pass the filters. On API
        /// failure HasError and a generic message are set and the offset is not advanced, so a
        /// later call asks for the same page again.
        /// </summary>
        public async Task NextListPage(int requestId) {
            ClearErrors();
            IsRefreshing = true;
            ApiResponse<PagingList<Location>> response = await ApiRepository.GetLocations(null, _locFilter);

            // a newer list request has superseded this one
            if (requestId != lastRequestId) return;

            if (response.Error != null) {
                IsRefreshing = false;
                OnLoadLocationError(response.Error);
                return;
            }

            HasError = false;
            var myCompany = Authenticator.Get().LoggedUser.company;
            foreach (var auxiliarVar in response.Response.list) {
                // For a customer-oriented company, when the master, device and logged-user owner
                // guids are all set and master differs from device owner, rows are narrowed. If
                // the device owner is the logged user, a location is kept only when that user owns
                // it or is its technician; otherwise it is kept only when the device owner owns
                // it.
                if (myCompany.IsCustomerOriented() && _locFilter.MasterOwnerGuid != null &&
                    _locFilter.DeviceOwnerGuid != null && _locFilter.LoggedUserOwnerGuid != null &&
                    _locFilter.MasterOwnerGuid != _locFilter.DeviceOwnerGuid) {
                    if (_locFilter.DeviceOwnerGuid == _locFilter.LoggedUserOwnerGuid) {
                        if (!auxiliarVar.core.dataOwnerGuid.Equals(_locFilter.LoggedUserOwnerGuid) &&
                            (!auxiliarVar.hasTechnician() ||
                             !auxiliarVar.hierarchies.technician.guid.Equals(_locFilter.LoggedUserOwnerGuid))) continue;
                    }
                    else {
                        if (!auxiliarVar.core.dataOwnerGuid.Equals(_locFilter.DeviceOwnerGuid)) continue;
                    }
                }

                // Hidden cores are skipped only after the owner check has passed.
                if (LocationsToHide == null || !LocationsToHide.Contains(auxiliarVar.core))
                    LocationList.Add(auxiliarVar);
            }

            // More pages exist while the response has a next link. The offset grows by PageSize
            // even when rows were filtered out, because it counts rows on the server.
            CanLoadMore = response.Response.links.next != null;
            LocationsNumber = response.Response.total;
            SetNoResultFound();
            _locFilter.offset += PageSize;
            IsRefreshing = false;
        }

        /// <summary>
        /// The no-locations message appears only once the last page is loaded and nothing was kept,
        /// so an empty filtered page with more to come doesn't trigger it.
        /// </summary>
        private void SetNoResultFound() {
            if (!CanLoadMore && LocationList.Count == 0) {
                HasError = true;
                Error = TranslationHelper.Translate("generic_no_locations");
            }
        }

        private void OnLoadLocationError(ApiError apiError) {
            HasError = true;
            Error = TranslationHelper.Translate("generic_error");
        }

        /// <summary>
        /// Loads the next page when the row that appeared is the last one, unless a load is running
        /// or no pages are left. Each call takes a new request id, which makes any older load still
        /// in flight stale.
        /// </summary>
        public void OnListItemAppearing(object sender, ItemVisibilityEventArgs e) {
            if (IsRefreshing || !CanLoadMore) return;

            var positionalLocation = e.Item as Location;
            var itemIndex = LocationList.IndexOf(positionalLocation);
            if (LocationList.Count - 1 == itemIndex) {
                NextListPage(getRequestId()); //NO AWAIT HERE because if we wait loading is not smoothly.
            }
        }

        /// <summary>
        /// Puts the edited location at the position of the entry with the same guid, so the row
        /// updates in place. The last match wins, and nothing happens when no entry matches or the
        /// argument is null.
        /// </summary>
        public void UpdateSelectedLocation(Location selectedLocation) {
            if (selectedLocation == null)
            {
                return;
            }

            int? index;
            index = null;
            for (var i = 0; i < LocationList.Count; i++) {
                if (LocationList[i].core.guid.Equals(selectedLocation.core.guid)) index = i;
            }

            if (index != null) {
                LocationList.RemoveAt((int) index);
                LocationList.Insert((int) index, selectedLocation);
            }
        }

        /// <summary>
        /// Opens the detail page for the tapped location inside ManageDoubleClick.
        /// DeleteLocationFromList and UpdateSelectedLocation are passed so the detail side can
        /// remove or replace the list entry; navigation is started without awaiting.
        /// </summary>
        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e) {
            CommonHelper.ManageDoubleClick(() => {
                if (e.SelectedItem == null) return;

                var selectedLocation = (Location) e.SelectedItem;
                App.NavigationService.NavigateAsync(
                    new LocationsDetailPage(selectedLocation, DeleteLocationFromList, UpdateSelectedLocation),
                    animated: false);
            });
        }

        /// <summary>
        /// ObservableCollection.Remove matches by Location equality and changes nothing when the
        /// item is absent.
        /// </summary>
        private void DeleteLocationFromList(Location location) {
            LocationList.Remove(location);
        }


        /// <summary>
        /// Rebuilds _locFilter from the filter screen, and the fresh Map drops the paging and every
        /// value set before. No request is made here, so ReloadList must follow for the new filter
        /// to take effect.
        /// </summary>
        public void SetFilterAndUpdateLocations(LocationsFiltersViewModel filters) {
            _locFilter = new LocationFilter.Map();
            if (filters.OnlyLocationsWithTelemetryDevice)
                _locFilter.withDevice = true;
            else
                _locFilter.withDevice = null;

            _locFilter.genericName = string.IsNullOrEmpty(filters.LocationText) ? null : filters.LocationText;
            if (filters.FilterByInstallationsNumber) {
                var comparator = filters.InstallationsComparator;
                // The NOT_EQUALS choice is sent as "!=" and other comparators pass through
                // unchanged, so ">" with 3 installations gives withEquipment ">3".
                comparator = comparator.Equals(LocationsFiltersViewModel.NOT_EQUALS) ? "!=" : comparator;
                _locFilter.withEquipment = comparator + filters.InstallationsNumber.ToString();
            }
            else {
                _locFilter.withEquipment = null;
            }

            if (filters.SelectedLocationCategories != null && filters.SelectedLocationCategories.Count > 0) {
                _locFilter.categories = new List<string>();
                _locFilter.types = new List<string>();
                foreach (var sgc in filters.SelectedLocationCategories.Values) {
                    // An entry with no type (Item2 null) filters by its category guid; otherwise
                    // it filters by the type guid.
                    if (sgc.Item2 == null) _locFilter.categories.Add(sgc.Item1.guid);
                    else _locFilter.types.Add(sgc.Item2.guid);
                }
            }

            if (!string.IsNullOrEmpty(filters.EquipmentText)) _locFilter.partialEquipmentCode = filters.EquipmentText;
            // A picked model that has a customGuid filters by that guid; otherwise the typed text
            // is sent as a partial model name.
            if (filters.EquipmentModelText != null) {
                if (filters.SelectedEquipmentModel != null && filters.SelectedEquipmentModel.customGuid != null) {
                    _locFilter.companyComponentModelGuids = new List<string>();
                    _locFilter.companyComponentModelGuids.Add(filters.SelectedEquipmentModel.customGuid);
                }
                else {
                    _locFilter.partialEquipmentModelName = filters.EquipmentModelText;
                }
            }
        }

        /// <summary>
        /// Fills the static map URL template with latitude and longitude twice, then the API key,
        /// in the positional order the template expects.
        /// </summary>
        public void SetMapSource(double lat, double lon) {
            MapSource = string.Format(
                GeolocationHelper.GMapsUrl.SQUARE_WITH_MARKER,
                lat,
                lon,
                lat,
                lon,
                GeolocationHelper.GMapsUrl.GOOGLE_STATIC_MAPS_KEY
            );
        }

        /// <summary>
        /// Deletes the current Location, and on success calls OnLocationDeleted and closes the
        /// page. Returns the API error, where null means success, so the caller can show it.
        /// </summary>
        internal async Task<ApiError> DeleteLocation() {
            var response = await ApiRepository.DeleteLocation(Location.core.guid);
            if (response.Error == null) {
                OnLocationDeleted(Location);
                App.NavigationService.GoBack();
            }

            return response.Error;
        }

        /// <summary>
        /// Increments and returns the newest request id; each call makes every earlier list request
        /// stale.
        /// </summary>
        public int getRequestId() {
            lastRequestId++;
            return lastRequestId;
        }

        /// <summary>
        /// Shapes of the embedded country code JSON. Preserve keeps their members from being
        /// stripped by the Xamarin linker, since they are reached only by reflection during
        /// deserialization.
        /// </summary>
        [Preserve(AllMembers = true)]
        public class PrefixElement {
            public string code { get; set; }
            public string name { get; set; }
        }

        [Preserve(AllMembers = true)]
        public class PrefixCountries {
            public PrefixElement[] countries { get; set; }
        }
    }
}

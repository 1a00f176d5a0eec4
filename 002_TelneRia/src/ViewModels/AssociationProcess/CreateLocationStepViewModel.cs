/*
 * Backs the new-location form. Name, code, phone, type and errors live here, while address,
 * position, e-mail, address error and map source are kept on the shared LocationStepViewModel. The
 * constructor resets those shared values, centres on the device's position or on 0,0, and starts
 * loading location types without awaiting them. LoadAddress geocodes a changed address into a
 * position, and a PropertyChanged handler keeps _geocodedAddress in step when other code moves the
 * position. CreateLocationCommand runs HasErrors and sends a LocationCreation. It then either
 * shows the error or closes the page and hands the new location to the step.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.LocationsModels;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Telneria.ViewModels.AssociationProcess
{
    /// <summary>
    /// Form of a new location inside the location step: address and position (shared with the
    /// step's view model and the map picker), type, name, code, e-mail and phone.
    /// </summary>
    public class CreateLocationStepViewModel : BaseViewModel
    {
        /// <summary>
        /// A location type as the type picker shows it.
        /// </summary>
        public class LocationTypeOption
        {
            public LocationTypeOption(LocationType type)
            {
                Type = type;
            }

            public LocationType Type { get; }

            /// <summary>
            /// Text is what the picker shows; Type carries the guid that CreateLocation sends.
            /// </summary>
            public string Text => Type.name;
        }

        /// <summary>
        /// Name, code and phone start empty. CreateLocation trims the name only after HasErrors has
        /// rejected a null or blank one.
        /// </summary>
        private string _locationName = string.Empty;
        private string _locationNameError;
        private string _locationCode = string.Empty;
        private string _locationCodeError;
        private string _locationEmailError;
        private string _locationPhone = string.Empty;
        private string _locationPhoneError;
        private string _error;
        private bool _isRefreshing;
        /// <summary>
        /// -1 means no type is chosen. LoadLocationTypes moves it to 0 only while it is still
        /// negative, and HasErrors rejects any index outside the list.
        /// </summary>
        private int _locationTypesListSelected = -1;

        /// <summary>
        /// Address last placed on the map, so leaving the field unchanged asks nothing.
        /// </summary>
        private string _geocodedAddress;

        public CreateLocationStepViewModel(LocationStepViewModel locationStepViewModel)
        {
            LocationStepViewModel = locationStepViewModel;
            LocationTypesList = new ObservableCollection<LocationTypeOption>();
            // The Command does not await CreateLocation itself; taps that overlap are stopped by
            // the IsRefreshing check inside CreateLocation.
            CreateLocationCommand = new Command(async () => await CreateLocation());

            // The form starts empty, placed where the user is.
            LocationStepViewModel.LocationAddress = new Address { fullAddress = string.Empty };
            // MyPosition may be null, and the form then starts at latitude 0, longitude 0.
            var position = GeolocationHelper.MyPosition;
            LocationStepViewModel.LocationPosition = position != null
                ? new GeoPosition(position.Latitude, position.Longitude)
                : new GeoPosition(0, 0);
            LocationEmail = string.Empty;
            UpdateMapSource();
            // This is not awaited: the constructor returns while the types load, and the picker
            // fills as each option is added.
            LoadLocationTypes();

            // A position set elsewhere (the map picker) goes with its address: that address is not
            // looked up again.
            LocationStepViewModel.PropertyChanged += (_, e) =>
            {
                // The flag tells writes made by LoadAddress apart from any other write of
                // LocationPosition. Only those other writes copy the field's current address.
                if (e.PropertyName == nameof(LocationStepViewModel.LocationPosition) && !_placingAddress)
                {
                    // Recording the address that came with the position stops the next LoadAddress
                    // from geocoding it and moving the marker off the picked point.
                    _geocodedAddress = LocationStepViewModel.LocationAddress?.fullAddress?.Trim();
                }
            };
        }

        /// <summary>
        /// True while LoadAddress writes the position it found.
        /// </summary>
        private bool _placingAddress;

        public LocationStepViewModel LocationStepViewModel { get; }

        public Command CreateLocationCommand { get; }

        public ObservableCollection<LocationTypeOption> LocationTypesList { get; }

        public int LocationTypesListSelected
        {
            get => _locationTypesListSelected;
            set => SetValue(ref _locationTypesListSelected, value);
        }

        /// <summary>
        /// This reads through to the step view model. UpdateMapSource raises the change for this
        /// property after each SetMapSource call.
        /// </summary>
        public string MapSource => LocationStepViewModel.MapSource;

        /// <summary>
        /// Only service companies give their own code to a location.
        /// </summary>
        public bool IsNotCustomerOrientedCompany => !Authenticator.Get().LoggedUser.company.IsCustomerOriented();

        public string LocationName
        {
            get => _locationName;
            set => SetValue(ref _locationName, value);
        }

        public string LocationNameError
        {
            get => _locationNameError;
            set
            {
                SetValue(ref _locationNameError, value);
                // HasLocationNameError is computed from the field, so its change is raised by
                // hand. Each error property below follows the same pattern.
                OnPropertyChanged(nameof(HasLocationNameError));
            }
        }

        public bool HasLocationNameError => !string.IsNullOrEmpty(_locationNameError);

        public string LocationCode
        {
            get => _locationCode;
            set => SetValue(ref _locationCode, value);
        }

        public string LocationCodeError
        {
            get => _locationCodeError;
            set
            {
                SetValue(ref _locationCodeError, value);
                OnPropertyChanged(nameof(HasLocationCodeError));
            }
        }

        public bool HasLocationCodeError => !string.IsNullOrEmpty(_locationCodeError);

        public string LocationEmail
        {
            get => LocationStepViewModel.LocationEmail;
            set
            {
                LocationStepViewModel.LocationEmail = value;
                // The value is stored on the step view model, so the change is raised here for
                // this object's bindings. It is raised on every set, whether or not the value
                // changed.
                OnPropertyChanged();
            }
        }

        public string LocationEmailError
        {
            get => _locationEmailError;
            set
            {
                SetValue(ref _locationEmailError, value);
                OnPropertyChanged(nameof(HasLocationEmailError));
            }
        }

        public bool HasLocationEmailError => !string.IsNullOrEmpty(_locationEmailError);

        public string LocationPhone
        {
            get => _locationPhone;
            set => SetValue(ref _locationPhone, value);
        }

        public string LocationPhoneError
        {
            get => _locationPhoneError;
            set
            {
                SetValue(ref _locationPhoneError, value);
                OnPropertyChanged(nameof(HasLocationPhoneError));
            }
        }

        public bool HasLocationPhoneError => !string.IsNullOrEmpty(_locationPhoneError);

        public string Error
        {
            get => _error;
            set
            {
                SetValue(ref _error, value);
                OnPropertyChanged(nameof(HasError));
            }
        }

        public bool HasError => !string.IsNullOrEmpty(_error);

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetValue(ref _isRefreshing, value);
        }

        /// <summary>
        /// Loads the location types a location can be created with (dummy types are internal).
        /// </summary>
        private async void LoadLocationTypes()
        {
            var response = await ApiRepository.GetLocationTypes();
            // A failed request or a missing list leaves the picker empty, shows the generic error
            // and keeps the index at -1.
            if (response.Response?.list == null)
            {
                Error = TranslationHelper.Translate("generic_error");
                return;
            }

            // Dummy types are left out and the rest are sorted by name, so index 0 is the first
            // real type alphabetically.
            foreach (var type in response.Response.list.Where(t => !t.dummy).OrderBy(t => t.name))
            {
                LocationTypesList.Add(new LocationTypeOption(type));
            }

            if (LocationTypesList.Count > 0 && LocationTypesListSelected < 0)
            {
                LocationTypesListSelected = 0;
            }
        }

        /// <summary>
        /// Places a changed address on the map; an address that cannot be placed is shown as an error
        /// on the field and the position stays where it was (the map picker sets it too).
        /// </summary>
        public async void LoadAddress()
        {
            string address = LocationStepViewModel.LocationAddress?.fullAddress?.Trim();
            // The map is refreshed even when no lookup follows, so a position set elsewhere still
            // reaches MapSource.
            UpdateMapSource();
            if (string.IsNullOrEmpty(address) || address.Equals(_geocodedAddress))
            {
                return;
            }

            // The address is recorded before the await. A second call with the same text, whether
            // during this lookup or after it failed, returns at the check above.
            _geocodedAddress = address;
            LocationStepViewModel.LocationAddressError = null;
            var positions = await new Geocoder().GetPositionsForAddressAsync(address);
            var found = positions?.FirstOrDefault();
            // A result at exactly 0,0 counts as not found; 0,0 is the same value the form uses
            // when the user's position is unknown.
            if (found == null || (found.Value.Latitude == 0 && found.Value.Longitude == 0))
            {
                LocationStepViewModel.LocationAddressError = TranslationHelper.Translate("generic_unable_to_find_the_address");
                return;
            }

            // The flag stops the constructor's handler from overwriting _geocodedAddress with
            // whatever the field holds now, which may already differ from the address that was
            // looked up.
            _placingAddress = true;
            LocationStepViewModel.LocationPosition = new GeoPosition(found.Value.Latitude, found.Value.Longitude);
            _placingAddress = false;
            UpdateMapSource();
        }

        private void UpdateMapSource()
        {
            var position = LocationStepViewModel.LocationPosition;
            // A null position keeps the old map source but still raises the MapSource change.
            if (position != null)
            {
                LocationStepViewModel.SetMapSource(position.latitude, position.longitude);
            }

            OnPropertyChanged(nameof(MapSource));
        }

        /// <summary>
        /// Checks the form; the first wrong field is reported and nothing is sent.
        /// </summary>
        private bool HasErrors()
        {
            // All errors are cleared first, so a field fixed since the last attempt no longer
            // shows its message.
            LocationNameError = null;
            LocationCodeError = null;
            LocationEmailError = null;
            LocationPhoneError = null;
            LocationStepViewModel.LocationAddressError = null;
            Error = null;

            // For example, a blank name together with a bad e-mail shows only the name error until
            // the name is filled.
            if (string.IsNullOrWhiteSpace(LocationStepViewModel.LocationAddress?.fullAddress))
            {
                LocationStepViewModel.LocationAddressError = TranslationHelper.Translate("generic_unable_to_find_the_address");
                return true;
            }

            if (string.IsNullOrWhiteSpace(LocationName))
            {
                LocationNameError = TranslationHelper.Translate("generic_mandatory_field");
                return true;
            }

            // E-mail and phone are optional: an empty value passes, and only a filled one is
            // checked.
            if (!string.IsNullOrEmpty(LocationEmail) && !CommonHelper.BIsValidEmail(LocationEmail))
            {
                LocationEmailError = TranslationHelper.Translate("example_mail_pattern");
                return true;
            }

            if (!string.IsNullOrEmpty(LocationPhone) && !CommonHelper.containsOnlyDigits(LocationPhone))
            {
                LocationPhoneError = TranslationHelper.Translate("generic_error_must_contain_only_digits");
                return true;
            }

            // The type error goes to the form-wide Error, since the picker has no field error of
            // its own.
            if (LocationTypesListSelected < 0 || LocationTypesListSelected >= LocationTypesList.Count)
            {
                Error = TranslationHelper.Translate("generic_mandatory_field");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the location; on success it is put at the top of the step's list and the form
        /// closes, on failure the form stays with the error.
        /// </summary>
        public async Task CreateLocation()
        {
            // IsRefreshing is checked first, so a tap during a request neither sends again nor
            // clears the errors shown.
            if (IsRefreshing || HasErrors())
            {
                return;
            }

            IsRefreshing = true;
            var position = LocationStepViewModel.LocationPosition;
            // A blank code, empty e-mail and empty phone are sent as null; lat and lon are null
            // only when no position is set.
            var creation = new LocationCreation
            {
                name = LocationName.Trim(),
                code = string.IsNullOrWhiteSpace(LocationCode) ? null : LocationCode.Trim(),
                typeGuid = LocationTypesList[LocationTypesListSelected].Type.guid,
                address = LocationStepViewModel.LocationAddress.fullAddress.Trim(),
                lat = position?.latitude,
                lon = position?.longitude,
                email = string.IsNullOrEmpty(LocationEmail) ? null : LocationEmail,
                number = string.IsNullOrEmpty(LocationPhone) ? null : LocationPhone
            };

            var response = await ApiRepository.CreateLocation(creation);
            // IsRefreshing is reset before the result is read, so the form can be sent again after
            // an error.
            IsRefreshing = false;

            if (response.Response == null)
            {
                // A geocoding failure from the server is shown on the address field. Any other
                // failure, including one with no Error, shows the generic message.
                if (response.Error != null && response.Error.isGeocalizzationFailed())
                {
                    LocationStepViewModel.LocationAddressError = TranslationHelper.Translate("generic_unable_to_find_the_address");
                }
                else
                {
                    Error = TranslationHelper.Translate("generic_error");
                }

                return;
            }

            // The page is popped first, so AddLocation runs once the step's page is showing again.
            await App.NavigationService.GoBack(1, true);
            LocationStepViewModel.AddLocation(response.Response);
        }
    }
}

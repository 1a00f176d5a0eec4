/*
 * Keeps two copies of the location filter state. The public properties are edited by the UI, while
 * the underscore-prefixed private ones hold the last applied values. ApplyFilters copies edited
 * values into the applied ones, and ReloadAppliedFilters copies them back to discard unapplied
 * edits. HasFilterApplied judges only the applied copies plus SelectedLocationCategories, which
 * has a single copy. Construction starts background loads of equipment models and location types,
 * and the two loading flags drive Loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Models.Api.LocationsModels;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.Notifications;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Telneria.ViewModels
{
    public class LocationsFiltersViewModel : BaseViewModel
    {
        /// <summary>
        /// Comparator symbols; GREATER is also the default, and HasFilterApplied counts any other
        /// applied comparator as an active filter.
        /// </summary>
        private static readonly string EQUALS = "=";
        private static readonly string GREATER = ">";
        private static readonly string LOWER = "<";
        public static string NOT_EQUALS = "≠";

        /// <summary>
        /// Applied copy of OnlyLocationsWithTelemetryDevice; its default, true, counts as no
        /// filter.
        /// </summary>
        private bool _onlyLocationsWithTelemetryDevice = true;
        
        /// <summary>
        /// Both start true, so Loading stays false until both loads have finished.
        /// </summary>
        private bool loadingEquipmentModels = true;
        private bool loadingLocTypes = true;
        
        public List<string> FilterInstallationComparators { get; set; } = new List<string>()
        {
            GREATER,
            LOWER,
            EQUALS,
            NOT_EQUALS
        };

        public ObservableCollection<EquipmentModel> EquipmentModels { get; set; } =
            new ObservableCollection<EquipmentModel>();

        public Dictionary<LocationCategory, List<LocationType>> LocationCategories { get; set; } =
            new Dictionary<LocationCategory, List<LocationType>>();

        /// <summary>
        /// Has no applied copy: selections count in HasFilterApplied at once, are untouched by
        /// ApplyFilters and ReloadAppliedFilters, and are cleared by Reset.
        /// </summary>
        public Dictionary<LocationCategory, Tuple<LocationCategory, LocationType>> SelectedLocationCategories
        { get; set; } = new Dictionary<LocationCategory, Tuple<LocationCategory, LocationType>>();

        public string InstallationsComparator { get; set; } = GREATER;
        public int? InstallationsNumber { get; set; } = 0;
        public bool OnlyLocationsWithTelemetryDevice { get; set; } = true;

        /// <summary>
        /// Private applied values, written only by ApplyFilters and read by HasFilterApplied and
        /// ReloadAppliedFilters.
        /// </summary>
        private string _locationText { get; set; }
        private string _equipmentText { get; set; }
        private string _equipmentModelText { get; set; }
        private EquipmentModel _selectedEquipmentModel { get; set; }
        private string _installationsComparator { get; set; } = GREATER;
        private int? _installationsNumber { get; set; } = 0;
        /// <summary>
        /// Applied copy of FilterByInstallationsNumber.
        /// </summary>
        public bool _filterByInstallationsNumber { get; set; }
        public string LocationText { get; set; }
        public string EquipmentText { get; set; }
        public string EquipmentModelText { get; set; }
        public EquipmentModel SelectedEquipmentModel { get; set; }
        public bool FilterByInstallationsNumber { get; set; }

        private bool LoadingLocTypes
        {
            get => loadingLocTypes;
            set
            {
                SetValue(ref loadingLocTypes, value);
                OnPropertyChanged(nameof(Loading));
            }
        }

        private bool LoadingEquipmentModels
        {
            get => loadingEquipmentModels;
            set
            {
                SetValue(ref loadingEquipmentModels, value);
                OnPropertyChanged(nameof(Loading));
            }
        }

        /// <summary>
        /// True only when both flags are false, meaning both loads are done; each flag's setter
        /// raises a change for this property.
        /// </summary>
        public bool Loading => !LoadingLocTypes && !LoadingEquipmentModels;

        public LocationsFiltersViewModel()
        {
            Init();
        }

        public bool HasFilterApplied {
            get
            {
                // Because && binds tighter than ||, the installation count matters only when that
                // filter is on, while a non-GREATER comparator counts even when it is off. With
                // all defaults and no categories the result is false.
                if (!string.IsNullOrEmpty(_locationText) ||
                    !string.IsNullOrEmpty(_equipmentText) ||
                    !string.IsNullOrEmpty(_equipmentModelText) ||
                    _selectedEquipmentModel != null ||
                    _filterByInstallationsNumber && _installationsNumber != 0 ||
                    !_installationsComparator.Equals(GREATER) || 
                    !_onlyLocationsWithTelemetryDevice || 
                    SelectedLocationCategories.Count > 0)
                {
                    return true;
                } else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Commits the edited values; category selections are not copied because they have only one
        /// copy.
        /// </summary>
        public void ApplyFilters()
        {
            _locationText = LocationText;
            _equipmentText = EquipmentText;
            _selectedEquipmentModel = SelectedEquipmentModel;
            _equipmentModelText = EquipmentModelText;
            _filterByInstallationsNumber = FilterByInstallationsNumber;
            _installationsComparator = InstallationsComparator;
            _installationsNumber = InstallationsNumber;
            _onlyLocationsWithTelemetryDevice = OnlyLocationsWithTelemetryDevice;
        }

        /// <summary>
        /// Restores the edit properties from the last applied values, dropping anything changed
        /// since ApplyFilters.
        /// </summary>
        public void ReloadAppliedFilters()
        {
            LocationText = _locationText;
            EquipmentText = _equipmentText;
            SelectedEquipmentModel = _selectedEquipmentModel;
            EquipmentModelText = _equipmentModelText;
            FilterByInstallationsNumber = _filterByInstallationsNumber;
            InstallationsComparator = _installationsComparator;
            InstallationsNumber = _installationsNumber;
            OnlyLocationsWithTelemetryDevice = _onlyLocationsWithTelemetryDevice;
        }

        public void Init()
        {
            // Both loads are started without being awaited and run concurrently, so a caller
            // cannot know when they finish except through Loading, and their failures are not
            // observed here.
            _ = System.Threading.Tasks.Task.Run(() =>
            {
                _ = LoadEquipmentModels();
                _ = LoadLocationTypes();
            });
        }

        private async System.Threading.Tasks.Task LoadLocationTypes()
        {
            LoadingLocTypes = true;
            var locationTypesTask =
                await ApiRepository.GetLocationTypes();

            // On a failed response the previous categories are kept, but the loading flag is still
            // cleared.
            if (locationTypesTask.Response != null)
            {
                LocationCategories = GroupLocationTypesByCategory(
                    locationTypesTask.Response);
            }

            LoadingLocTypes = false;
        }

        private async System.Threading.Tasks.Task LoadEquipmentModels()
        {
            LoadingEquipmentModels = true;
            var equipmentModels = await ApiRepository.GetEquipmentModels(true);
            if (equipmentModels.Response != null)
            {
                // Fills a new collection and swaps it in whole, instead of adding to the one
                // already exposed.
                var models = new ObservableCollection<EquipmentModel>();
                foreach (var equipmentModel in equipmentModels.Response.list)
                {
                    models.Add(equipmentModel);
                }

                EquipmentModels = models;
            }

            LoadingEquipmentModels = false;
        }

        /// <summary>
        /// Groups types by category in input order, e.g. types A (category X), B (Y), C (X) give
        /// {X: [A, C], Y: [B]}; keys rely on LocationCategory's equality.
        /// </summary>
        private Dictionary<LocationCategory, List<LocationType>> GroupLocationTypesByCategory(
            SimpleList<LocationType> lct)
        {
            var groupByCategory = new Dictionary<LocationCategory, List<LocationType>>();
            foreach (var locationType in lct.list)
            {
                var lTypeLocCategory = locationType.GetLocationCategory();
                if (!groupByCategory.ContainsKey(lTypeLocCategory))
                {
                    groupByCategory.Add(lTypeLocCategory, new List<LocationType>());
                }

                groupByCategory[lTypeLocCategory].Add(locationType);
            }

            return groupByCategory;
        }

        /// <summary>
        /// Resets only the edit properties, so the applied values and HasFilterApplied stay
        /// unchanged until ApplyFilters; category selections, which have no applied copy, are
        /// cleared immediately.
        /// </summary>
        public void Reset()
        {
            LocationText = null;
            EquipmentText = null;
            EquipmentModelText = null;
            SelectedEquipmentModel = null;
            FilterByInstallationsNumber = false;
            InstallationsComparator = GREATER;
            InstallationsNumber = 0;
            OnlyLocationsWithTelemetryDevice = true;
            SelectedLocationCategories.Clear();
        }
    }
}

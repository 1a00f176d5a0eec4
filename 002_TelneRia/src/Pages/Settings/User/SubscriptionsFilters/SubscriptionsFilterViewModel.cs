/*
 * Turns the filter page's inputs (search text, an optional expiration date and a status picker)
 * into a ServiceInstanceFilter. The constructor fills the status picker and selects its first
 * entry, so ApplyFilters can index it right away. ApplyFilters builds the filter, hands it to the
 * parent group view model and then navigates back.
 */
using System;
using System.Collections.ObjectModel;
using Telneria.Helpers;
using Telneria.ViewModels;
using Telneria.Models.Api.Subscriptions;
using Telneria.Pages.Settings.User.SubscriptionsGroup;

namespace Telneria.Pages.Settings.User.SubscriptionsFilters
{
    public class SubscriptionsFilterViewModel : BaseViewModel
    {
        private bool _isExpirationDateChecked;
        private DateTime _selectedDate;
        private int _statusPickerSelectedIndex;
        private ObservableCollection<string> _statusPickerSource;
        private string _searchBarText = string.Empty;

        /// <summary>
        /// Parent receives every filter built here, and the picker is filled before ApplyFilters
        /// reads it.
        /// </summary>
        public SubscriptionsFilterViewModel(SubscriptionsGroupViewModel subscriptionsGroupViewModel)
        {
            Parent = subscriptionsGroupViewModel;
            BuildStatusesCollection();
        }

        private SubscriptionsGroupViewModel Parent { get; }

        public string SearchBarText
        {
            get => _searchBarText;
            set => SetValue(ref _searchBarText, value);
        }

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set => SetValue(ref _selectedDate, value);
        }

        public ObservableCollection<string> StatusPickerSource
        {
            get => _statusPickerSource;
            set => SetValue(ref _statusPickerSource, value);
        }

        public bool IsExpirationDateChecked
        {
            get => _isExpirationDateChecked;
            set => SetValue(ref _isExpirationDateChecked, value);
        }

        public int StatusPickerSelectedIndex
        {
            get => _statusPickerSelectedIndex;
            set => SetValue(ref _statusPickerSelectedIndex, value);
        }

        private void BuildStatusesCollection()
        {
            // Entry order matters: index 0 is the translated, upper-cased "all" label, which
            // matches no state name and so leaves the state unfiltered, while ACTIVE and EXPIRED
            // are stored as enum names so ApplyFilters can compare them back.
            var obsColleciton = new ObservableCollection<string>();
            {
                obsColleciton.Add(TranslationHelper.Translate("generic_all").ToUpper());
                obsColleciton.Add(ServiceInstanceFilter.InstanceState.ACTIVE.ToString());
                obsColleciton.Add(ServiceInstanceFilter.InstanceState.EXPIRED.ToString());
            }

            StatusPickerSource = obsColleciton;
            StatusPickerSelectedIndex = 0;
        }

        public void ApplyFilters()
        {
            var apiFilter = new ServiceInstanceFilter();

            // Builds a year-month-day string with month and day zero-padded to two digits, so
            // month 3 and day 5 become "03" and "05"; it is set only while the checkbox is on.
            if (IsExpirationDateChecked)
                apiFilter.expiringBy =
                    $"{SelectedDate.Date.Year}-{(SelectedDate.Date.Month < 10 ? $"0{SelectedDate.Date.Month.ToString()}" : $"{SelectedDate.Date.Month.ToString()}")}-{(SelectedDate.Date.Day < 10 ? $"0{SelectedDate.Date.Day.ToString()}" : $"{SelectedDate.Date.Day.ToString()}")}";

            ServiceInstanceFilter.InstanceState? instanceStateFilter = null;
            var status = StatusPickerSource[StatusPickerSelectedIndex];
            if (status.Equals(ServiceInstanceFilter.InstanceState.ACTIVE.ToString()))
                instanceStateFilter = ServiceInstanceFilter.InstanceState.ACTIVE;
            else if (status.Equals(ServiceInstanceFilter.InstanceState.EXPIRED.ToString()))
                instanceStateFilter = ServiceInstanceFilter.InstanceState.EXPIRED;

            // A null state means "all", so instanceState keeps its default.
            if (instanceStateFilter.HasValue)
                apiFilter.instanceState = instanceStateFilter;

            // The search text goes through unchanged; it starts as an empty string.
            apiFilter.partialDeviceCode = SearchBarText;
            Parent.ApplyFilters(apiFilter);

            App.NavigationService.GoBack(1, true);
        }
    }
}

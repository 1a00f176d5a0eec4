/*
 * Popup that lets the user choose which alarm types to filter by. The constructor wraps each alarm
 * type in an AlarmFilter and pre-checks it from the filters already applied. Checkbox handlers
 * keep the select-all flag and the item checks in step. Apply raises OnFilterApplied with the
 * checked alarms and that flag, then closes the popup.
 */
using Telneria.Models.Api;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telneria.Helpers;
using Bluetooth.utils;

namespace Telneria.Pages.Equipment.BigChart
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmTypesFilterPopUp : PopupPage
    {
        private ObservableCollection<AlarmFilter> _alarmTypesFilters;
        private bool _selectAll;
        private bool _any;

        /// <summary>
        /// Carries the checked alarms and whether select-all was on.
        /// </summary>
        public event EventHandler<(List<Alarm>, bool)> OnFilterApplied;

        public bool Any
        {
            get => _any;
            set
            {
                _any = value;
                // Passing null notifies bindings that every property changed.
                OnPropertyChanged(null);
            }
        }
        public bool SelectAll
        {
            get => _selectAll;
            set
            {
                _selectAll = value;
                OnPropertyChanged(null);
            }
        }
        public ObservableCollection<AlarmFilter> AlarmTypesFilters
        {
            get => _alarmTypesFilters;
            set
            {
                _alarmTypesFilters = value;
                OnPropertyChanged(null);
            }
        }
        public AlarmTypesFilterPopUp(IEnumerable<Alarm> alarmTypes, List<Alarm> alreadyApplied)
        {
            AlarmTypesFilters = new ObservableCollection<AlarmFilter>();
            // An item starts checked when alreadyApplied is null or empty, or when it holds the
            // same guid. For example, an empty list checks every type.
            AlarmTypesFilters.AddRange(alarmTypes.Select(at => new AlarmFilter(at, alreadyApplied == null
                                                                                 || !alreadyApplied.Any()
                                                                                 || alreadyApplied.Select(f => f.guid).Contains(at.guid))));
            Any = AlarmTypesFilters.Any();

            // Set before InitializeComponent so the XAML bindings resolve against this page.
            BindingContext = this;
            
            InitializeComponent();
        }

        private async void OnApply(object sender, EventArgs e)
        {
            OnFilterApplied?.Invoke(this, (AlarmTypesFilters.Where(atf => atf.Checked).Select(atf => atf.Alarm).ToList(), SelectAll));
            await App.NavigationService.PopPopup();
        }

        private void OnAllChecked(object sender, CheckedChangedEventArgs e)
        {
            // Unticking select-all leaves the items as they are.
            if (e.Value) AlarmTypesFilters.ForEach(atf => atf.Checked = true);
        }

        private void CheckBox_OnCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Starts from true and ANDs in each filter's Checked, so one unchecked item clears
            // SelectAll.
            SelectAll = AlarmTypesFilters.Fold((bool b, AlarmFilter filter) => filter.Checked && b, true);
        }

        private void OnCloseTapped(object sender, EventArgs e)
        {
            // Closes without raising OnFilterApplied, so no filter change is reported.
            App.NavigationService.PopPopup();
        }
    }
}

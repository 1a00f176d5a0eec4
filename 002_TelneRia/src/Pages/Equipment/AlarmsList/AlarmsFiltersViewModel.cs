/*
 * Backs an alarm-filter form for one equipment item by keeping two copies of the user's choices:
 * working values bound to the severity picker, status picker, raised-date checkbox and date, and a
 * saved copy in the _valid* fields. SaveState copies working values into the saved copy and
 * SetOriginalFilterParams copies them back, so edits can be committed or rolled back. The
 * constructor fills the picker lists and then restores from the saved copy, so a new instance
 * starts with both indices at 0, the checkbox cleared and the date two months back. CreateFilter
 * turns the working choices into an AlarmFilter, posts it through ApiRepository, and keeps either
 * the server's filter or its error message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Services.Data.RestApi;
using Telneria.ViewModels;

namespace Telneria.Pages.Equipment.AlarmsList
{
    public class AlarmsFiltersViewModel : BaseViewModel
    {
        private string _error = string.Empty;
        private int _alarmSeverityCollectionIndex = -1;
        private int _alarmStatusCollectionIndex = -1;
        private DateTime _raisedFromDate;
        /// <summary>
        /// Seeds the date restored by the constructor and kept whenever SaveState runs with the
        /// checkbox cleared.
        /// </summary>
        private DateTime _validRaisedFromDate = DateUtils.TwoMonthsAgo(TimeZoneInfo.Local);
        private bool _isRefreshing;
        private bool _isRaisedDateCheckBoxChecked;
        public bool IsResetVisible
        {
            get
            {
                // Because && binds tighter than ||, this reads as (non-null AlarmFilter whose
                // IsEmpty() is true) or any working choice off its default, and is always false
                // while a request runs.
                return ((AlarmFilter != null && AlarmFilter.IsEmpty() ||
                AlarmSeverityCollectionIndex != 0 ||
                AlarmStatusCollectionIndex != 0 ||
                IsRaisedDateCheckBoxChecked) && !IsRefreshing);
            }
        }

        public string Error {
            get { return _error; }
            set
            {
                _error = value;
                OnPropertyChanged();
            }
        }

        public bool HasError {
            get { return !string.IsNullOrEmpty(Error); }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged();
                OnPropertyChanged("IsResetVisible");
            }
        }

        private string _equipmentGuid;

        private DateTime? _beginDate;

        private ObservableCollection<AlarmSeverity> _alarmSeverityCollection;
        private ObservableCollection<AlarmStatus> _alarmStatusCollection;
        private int _validAlarmSeverityCollectionIndex;
        private int _validAlarmStatusCollectionIndex;
        private bool _validRaisedCheckBoxChecked;

        /// <summary>
        /// Reads the saved copy, not the working values, so it changes only after SaveState.
        /// </summary>
        public bool HasFilterApplied
        {
            get { return _validRaisedCheckBoxChecked || 
                            _validAlarmSeverityCollectionIndex != 0 ||
                            _validAlarmStatusCollectionIndex != 0; }
        }

        public int AlarmStatusCollectionIndex
        {
            get => _alarmStatusCollectionIndex;
            set
            {
                SetValue(ref _alarmStatusCollectionIndex, value);
                OnPropertyChanged(nameof(IsResetVisible));
            }
        }

        public int AlarmSeverityCollectionIndex
        {
            get => _alarmSeverityCollectionIndex;
            set
            {
                SetValue(ref _alarmSeverityCollectionIndex, value);
                OnPropertyChanged(nameof(IsResetVisible));
            }
        }

        public DateTime RaisedFromDate
        {
            get => _raisedFromDate;
            set { SetValue(ref _raisedFromDate, value); }
        }

        public ObservableCollection<AlarmStatus> AlarmStatusCollection
        {
            get => _alarmStatusCollection;
            set => SetValue(ref _alarmStatusCollection, value);
        }

        public ObservableCollection<AlarmSeverity> AlarmSeverityCollection
        {
            get => _alarmSeverityCollection;
            set => SetValue(ref _alarmSeverityCollection, value);
        }

        public bool IsRaisedDateCheckBoxChecked
        {
            get => _isRaisedDateCheckBoxChecked;
            set
            {
                SetValue(ref _isRaisedDateCheckBoxChecked, value);
                OnPropertyChanged(nameof(IsResetVisible));
            }
        }

        public AlarmFilter AlarmFilter { get; set; }

        /// <summary>
        /// Indices start at -1 in their fields, but BuildCollections ends by restoring them to 0,
        /// which GetAlarmFilter needs because it indexes the collections directly.
        /// </summary>
        public AlarmsFiltersViewModel(string equipmentGuid)
        {
            _equipmentGuid = equipmentGuid;
            BuildCollections();
        }

        public void SaveState()
        {
            _validAlarmSeverityCollectionIndex = AlarmSeverityCollectionIndex;
            _validAlarmStatusCollectionIndex = AlarmStatusCollectionIndex;
            // The date is saved only while the checkbox is checked; otherwise the last saved date
            // is kept for the next restore.
            if (IsRaisedDateCheckBoxChecked)
            {
                _validRaisedFromDate = RaisedFromDate;
            }
            _validRaisedCheckBoxChecked = IsRaisedDateCheckBoxChecked;
        }

        /// <summary>
        /// Goes through the public setters so bound views and IsResetVisible get change
        /// notifications.
        /// </summary>
        public void SetOriginalFilterParams()
        {
            AlarmSeverityCollectionIndex = _validAlarmSeverityCollectionIndex;
            AlarmStatusCollectionIndex = _validAlarmStatusCollectionIndex;
            RaisedFromDate = _validRaisedFromDate;
            IsRaisedDateCheckBoxChecked = _validRaisedCheckBoxChecked;
        }

        private void BuildCollections()
        {
            var severityCollection = new ObservableCollection<AlarmSeverity>();
            var statusCollection = new ObservableCollection<AlarmStatus>();

            // Order sets the index mapping: 0 All, 1 High, 2 Urgent, 3 Warning.
            severityCollection.Add(AlarmSeverity.All);
            severityCollection.Add(AlarmSeverity.High);
            severityCollection.Add(AlarmSeverity.Urgent);
            severityCollection.Add(AlarmSeverity.Warning);

            // A null status marks "all"; the others carry codes 0 to 3, so index 2 selects code 1.
            statusCollection.Add(new AlarmStatus(TranslationHelper.Translate("generic_all"), null));
            statusCollection.Add(new AlarmStatus(TranslationHelper.Translate("generic_not_managed"), 0));
            statusCollection.Add(new AlarmStatus(TranslationHelper.Translate("generic_managed"), 1));
            statusCollection.Add(new AlarmStatus(TranslationHelper.Translate("generic_recently_closed"), 2));
            statusCollection.Add(new AlarmStatus(TranslationHelper.Translate("generic_closed"), 3));

            AlarmSeverityCollection = severityCollection;
            AlarmStatusCollection = statusCollection;

            // Must follow the collection assignments so the restored indices point into filled
            // lists.
            SetOriginalFilterParams();
        }

        public async Task CreateFilter()
        {
            Error = string.Empty;
            // Setting this raises IsResetVisible too, hiding reset until the call finishes.
            IsRefreshing = true;
            AlarmFilter = GetAlarmFilter();
            var response = await ApiRepository.CreateAlarmFilter(AlarmFilter);
            // When the API returns no filter, the error message is read from response.Error, and
            // the locally built filter stays in AlarmFilter.
            if (response.Response != null)
            {
                AlarmFilter = response.Response;
            }
            else
            {
                Error = response.Error.parsedError.message;
            }
            IsRefreshing = false;
        }

        private AlarmFilter GetAlarmFilter() 
        {
            // The date is sent as an ISO 8601 string only when the checkbox is checked; otherwise
            // the begin date is null.
            var beginDate = IsRaisedDateCheckBoxChecked ? DateUtils.ToIso8601(RaisedFromDate) : null;
            // The "All" entry has a null guid, giving a null severity list; any other entry gives
            // a one-item list with its guid.
            var severity = AlarmSeverityCollection[AlarmSeverityCollectionIndex].guid == null ? null : new List<string>() { AlarmSeverityCollection[AlarmSeverityCollectionIndex].guid };
            // "All" expands to every code, 0 through 3, rather than null; for example index 4
            // (closed) gives a list holding only 3.
            var status = AlarmStatusCollection[AlarmStatusCollectionIndex].status == null ? new List<int>{ 0,1,2,3} : new List<int> { AlarmStatusCollection[AlarmStatusCollectionIndex].status.Value };

            return new AlarmFilter(beginDate, null, null, severity, status);
        }

        /// <summary>
        /// Changes only working values; the saved copy and RaisedFromDate are left as they were
        /// until SaveState runs.
        /// </summary>
        public void ResetFilters()
        {
            IsRaisedDateCheckBoxChecked = false;
            AlarmSeverityCollectionIndex = 0;
            AlarmStatusCollectionIndex = 0;
        }

        /// <summary>
        /// Pairs a translated label with the guid sent to the API; the shared instances are
        /// created, and their labels translated, once when the type is first used.
        /// </summary>
        public class AlarmSeverity
        {
            public static readonly AlarmSeverity All = new AlarmSeverity(TranslationHelper.Translate("generic_all"),null);
            public static readonly AlarmSeverity Urgent = new AlarmSeverity(TranslationHelper.Translate("generic_severity_urgent"), AlarmFilter.SEVERITY_URGENT_GUID);
            public static readonly AlarmSeverity High = new AlarmSeverity(TranslationHelper.Translate("generic_severity_high"), AlarmFilter.SEVERITY_HIGH_GUID);
            public static readonly AlarmSeverity Warning = new AlarmSeverity(TranslationHelper.Translate("generic_severity_warning"), AlarmFilter.SEVERITY_WARNING_GUID);

            public string name { get; set; }
            public string guid { get; set; }

            public AlarmSeverity(string name,string guid)
            {
                this.name = name;
                this.guid = guid;
            }
        }

        /// <summary>
        /// Pairs a translated label with a nullable status code, where null stands for every status
        /// in GetAlarmFilter.
        /// </summary>
        public class AlarmStatus
        {
            public string name { get; set; }
            public int? status { get; set; }

            public AlarmStatus(string name, int? status)
            {
                this.name = name;
                this.status = status;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.SfChart.XForms;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.Filters;
using Telneria.Pages.Equipment.BigChart;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Permissions;
using Xamarin.Forms;
using TemperatureValue = Telneria.ViewModels.TemperatureWidgetViewModel.TemperatureValue;
using StripLineDimensions = Telneria.ViewModels.TemperatureWidgetViewModel.StripLineDimensions;

namespace Telneria.ViewModels.EquipmentPageVM.BigChart
{
    /// <summary>
    /// The full-screen chart of one diagnostic of an equipment: a 12-hour window that moves back
    /// and forth or jumps to a day, the HACCP bands, and the alarms raised in the window.
    /// </summary>
    public class BigChartViewModel : StatedUiElement
    {
        /// <summary>
        /// The length of the window the chart shows.
        /// </summary>
        public static readonly TimeSpan Window = TimeSpan.FromHours(12);

        private const int MaxAlarms = 100;

        private readonly string _equipmentGuid;
        private readonly TimeZoneInfo _timeZone;

        private List<DiagnosticTypeAlarmConfig> _diagnosticTypes = new List<DiagnosticTypeAlarmConfig>();
        private int _selectedDiagnosticTypeIndex = -1;
        private DateTime _currentDate;
        private List<TemperatureValue> _data = new List<TemperatureValue>();
        private double? _minValue;
        private double? _maxValue;
        private StripLineDimensions _hotStripLine;
        private StripLineDimensions _coldStripLine;
        private bool _hasHaccp;
        private bool _alarmsOn;
        private bool _nextButtonVisible;
        private List<Alarm> _windowAlarms = new List<Alarm>();
        private List<Alarm> _allowedAlarms;

        public BigChartViewModel(string equipmentGuid, TimeZoneInfo timeZone)
        {
            _equipmentGuid = equipmentGuid;
            _timeZone = timeZone ?? TimeZoneInfo.Local;
        }

        public List<DiagnosticTypeAlarmConfig> DiagnosticTypes
        {
            get => _diagnosticTypes;
            set => SetValue(ref _diagnosticTypes, value);
        }

        public int SelectedDiagnosticTypeIndex
        {
            get => _selectedDiagnosticTypeIndex;
            set => SetValue(ref _selectedDiagnosticTypeIndex, value);
        }

        public DiagnosticTypeAlarmConfig SelectedDiagnosticType =>
            SelectedDiagnosticTypeIndex >= 0 && SelectedDiagnosticTypeIndex < DiagnosticTypes.Count
                ? DiagnosticTypes[SelectedDiagnosticTypeIndex]
                : null;

        /// <summary>
        /// The end of the window shown.
        /// </summary>
        public DateTime CurrentDate
        {
            get => _currentDate;
            set
            {
                // The date picker shows the window's day only and writes that day back: the
                // window stays where it is.
                if (value == _currentDate.Date)
                {
                    return;
                }

                SetValue(ref _currentDate, value);
                NextButtonVisible = value < DateTime.Now;
            }
        }

        public DateTime WindowStart => CurrentDate - Window;

        public List<TemperatureValue> Data
        {
            get => _data;
            set => SetValue(ref _data, value);
        }

        public double? MinValue
        {
            get => _minValue;
            set { SetValue(ref _minValue, value); OnPropertyChanged(nameof(Interval)); }
        }

        public double? MaxValue
        {
            get => _maxValue;
            set { SetValue(ref _maxValue, value); OnPropertyChanged(nameof(Interval)); }
        }

        /// <summary>
        /// The step of the value axis: a fifth of the range, at least 1.
        /// </summary>
        public double Interval => MinValue.HasValue && MaxValue.HasValue && MaxValue > MinValue
            ? Math.Max(1, Math.Round((MaxValue.Value - MinValue.Value) / 5))
            : 1;

        public StripLineDimensions HotStripLine
        {
            get => _hotStripLine;
            set => SetValue(ref _hotStripLine, value);
        }

        public StripLineDimensions ColdStripLine
        {
            get => _coldStripLine;
            set => SetValue(ref _coldStripLine, value);
        }

        public bool HasHaccp
        {
            get => _hasHaccp;
            set => SetValue(ref _hasHaccp, value);
        }

        /// <summary>
        /// True while the window ends before now, so the window can move forward.
        /// </summary>
        public bool NextButtonVisible
        {
            get => _nextButtonVisible;
            set => SetValue(ref _nextButtonVisible, value);
        }

        public bool HasAlarmsPermission => PermissionsService.Alarms.HasPermissionForAccessEquipmentListAlarms;

        /// <summary>
        /// Whether the alarms raised in the window are drawn over the chart.
        /// </summary>
        public bool AlarmsOn
        {
            get => _alarmsOn;
            set
            {
                SetValue(ref _alarmsOn, value);
                OnPropertyChanged(nameof(AlarmIconSource));
            }
        }

        public string AlarmIconSource => AlarmsOn ? "ic_alarm_on" : "ic_alarm_off";

        public string AlarmTypesFiltersIconSource => AllowedAlarms != null ? "ic_filter_selected" : "ic_filter";

        /// <summary>
        /// One alarm of each type raised in the window, to choose which types are drawn; a chosen
        /// type is offered with the alarm it was chosen by, since the popup ticks it by the alarm's guid.
        /// </summary>
        public IEnumerable<Alarm> AvailableAlarms => _windowAlarms
            .Where(a => a.type != null)
            .GroupBy(a => a.type.guid)
            .Select(g => AllowedAlarms?.FirstOrDefault(a => a.type?.guid == g.Key) ?? g.First())
            .ToList();

        /// <summary>
        /// The alarms whose types are drawn; null means every type.
        /// </summary>
        public List<Alarm> AllowedAlarms
        {
            get => _allowedAlarms;
            private set
            {
                SetValue(ref _allowedAlarms, value);
                OnPropertyChanged(nameof(AlarmTypesFiltersIconSource));
            }
        }

        /// <summary>
        /// Loads the diagnostics the chart can show and sets the window to end at the given date.
        /// </summary>
        public async Task<bool> Init(DateTime date)
        {
            var response = await ApiRepository.GetEquipmentDiagnosticTypes(_equipmentGuid, true);
            if (response.Response == null)
            {
                return false;
            }

            DiagnosticTypes = response.Response.list
                .Where(dt => dt.hasLineChartWidgetRepresentation())
                .Select(dt => new DiagnosticTypeAlarmConfig(dt, null))
                .ToList();
            CurrentDate = date;
            return DiagnosticTypes.Count > 0;
        }

        /// <summary>
        /// Selects the diagnostic of the small chart the page was opened from (the first one when
        /// it is not among the chart's diagnostics).
        /// </summary>
        public void SetSelectedDiagnosticType(DiagnosticTypeAlarmConfig diagnosticType)
        {
            var index = diagnosticType == null
                ? -1
                : DiagnosticTypes.FindIndex(dt => dt.DiagnosticType.guid == diagnosticType.DiagnosticType.guid);
            SelectedDiagnosticTypeIndex = index < 0 ? 0 : index;
        }

        /// <summary>
        /// Moves the window 12 hours back (left) or forward, never past now.
        /// </summary>
        public async Task<bool> Move(bool left)
        {
            var end = left ? CurrentDate - Window : CurrentDate + Window;
            if (end > DateTime.Now)
            {
                end = DateTime.Now;
            }

            return await JumpToDate(end);
        }

        /// <summary>
        /// Shows the window that ends at the given time (a past day: its evening; today: now) and
        /// loads its values.
        /// </summary>
        public async Task<bool> JumpToDate(DateTime date)
        {
            var end = date;
            if (date.TimeOfDay == TimeSpan.Zero)
            {
                end = date.Date.AddDays(1).AddSeconds(-1);
            }

            if (end > DateTime.Now)
            {
                end = DateTime.Now;
            }

            CurrentDate = end;
            return await LoadData();
        }

        /// <summary>
        /// Loads the values of the selected diagnostic in the window.
        /// </summary>
        public async Task<bool> LoadData()
        {
            var diagnosticType = SelectedDiagnosticType;
            if (diagnosticType == null)
            {
                return false;
            }

            var filter = await ApiRepository.PostDiagnosticFilter(
                DiagnosticFilter.ValuesBetweenDates(diagnosticType.DiagnosticType.guid, WindowStart, CurrentDate, _timeZone));
            if (filter.Response == null)
            {
                return false;
            }

            var diagnostics = await ApiRepository.GetEquipmentDiagnostics(_equipmentGuid, filter.Response.guid);
            if (diagnostics.Response == null)
            {
                return false;
            }

            ShowValues(diagnostics.Response);
            return true;
        }

        private void ShowValues(SimpleList<Diagnostic> diagnostics)
        {
            var values = new List<TemperatureValue>();
            Diagnostic diagnostic = diagnostics.list?.FirstOrDefault();
            foreach (var value in diagnostic?.values ?? new DiagnosticValue[0])
            {
                double? temperature = null;
                if (value != null && !value.IsEmpty())
                {
                    var celsius = value.param2 ?? value.param1;
                    temperature = celsius.HasValue ? AppSettingsHelper.GetTemperatureValueFromCelsius(celsius.Value) : (double?)null;
                }

                values.Add(new TemperatureValue(DateUtils.ParseZoned(value.beginDate), temperature));
            }

            var known = values.Where(v => v.Value.HasValue).Select(v => v.Value.Value).ToList();
            double? min = known.Any() ? known.Min() : (double?)null;
            double? max = known.Any() ? known.Max() : (double?)null;
            var margin = AppSettingsHelper.IsCelsiusOn ? 3.0 : 5.4;

            var haccp = diagnostic?.haccpConfiguration;
            if (haccp != null)
            {
                var haccpMin = AppSettingsHelper.GetTemperatureValueFromCelsius(haccp.minTemperature);
                var haccpMax = AppSettingsHelper.GetTemperatureValueFromCelsius(haccp.maxTemperature);
                MaxValue = Math.Max(max ?? haccpMax, haccpMax) + margin;
                MinValue = Math.Min(min ?? haccpMin, haccpMin) - margin;
                HotStripLine = new StripLineDimensions(haccpMax, MaxValue.Value - haccpMax, Diagnostic.hotColorsTransparent[0]);
                ColdStripLine = new StripLineDimensions(MinValue.Value, haccpMin - MinValue.Value, Diagnostic.coldColorsTransparent[0]);
                HasHaccp = true;
            }
            else
            {
                MaxValue = max + margin;
                MinValue = min - margin;
                HasHaccp = false;
            }

            Data = values;
        }

        /// <summary>
        /// The alarms raised in the window, of the allowed types, as marks over the chart (a tap on
        /// one opens its details). Null when they could not be loaded.
        /// </summary>
        public async Task<List<ChartAnnotation>> GetAlarmAnnotations()
        {
            var filter = await ApiRepository.CreateAlarmFilter(
                new Models.Api.AlarmFilter(DateUtils.ToIso8601(WindowStart), DateUtils.ToIso8601(CurrentDate)));
            if (filter.Response == null)
            {
                return null;
            }

            var alarms = await ApiRepository.GetEquipmentAlarms(_equipmentGuid, filter.Response.guid, MaxAlarms, 0);
            if (alarms.Response == null)
            {
                return null;
            }

            _windowAlarms = alarms.Response.list ?? new List<Alarm>();

            var allowedTypes = AllowedAlarms?.Select(a => a.type?.guid).ToList();
            var annotations = new List<ChartAnnotation>();
            foreach (var alarm in _windowAlarms)
            {
                if (allowedTypes != null && !allowedTypes.Contains(alarm.type?.guid))
                {
                    continue;
                }

                if (alarm.firstSignalDate == null)
                {
                    continue;
                }

                var begin = DateUtils.ParseZoned(alarm.firstSignalDate);
                var endText = alarm.closureDate ?? alarm.lastSignalDate;
                var end = endText == null ? CurrentDate : DateUtils.ParseZoned(endText);
                if (end < begin)
                {
                    end = begin;
                }

                annotations.Add(new AlarmAnnotationBackground(alarm)
                {
                    X1 = begin,
                    X2 = end,
                    Y1 = MinValue ?? 0,
                    Y2 = MaxValue ?? 0,
                    Text = alarm.type?.name
                });
                annotations.Add(new VerticalLineAnnotation
                {
                    X1 = begin,
                    StrokeColor = Color.Red
                });
            }

            return annotations;
        }

        /// <summary>
        /// A line at each midnight inside the window, labelled with the day.
        /// </summary>
        public IEnumerable<ChartAnnotation> GetDaysAnnotations()
        {
            var annotations = new List<ChartAnnotation>();
            for (var day = WindowStart.Date.AddDays(1); day <= CurrentDate; day = day.AddDays(1))
            {
                annotations.Add(new VerticalLineAnnotation
                {
                    X1 = day,
                    StrokeColor = Color.Gray,
                    Text = DateUtils.FormatDate(day)
                });
            }

            return annotations;
        }

        /// <summary>
        /// Draws only the alarms of the chosen types (every type when all or none are chosen, as
        /// the popup then ticks them all).
        /// </summary>
        public void SetAlarmTypeFilters(List<Alarm> alarms, bool all)
        {
            AllowedAlarms = all || alarms.Count == 0 ? null : alarms;
        }

        public void DisableAlarmTypeFilters()
        {
            AllowedAlarms = null;
        }
    }
}

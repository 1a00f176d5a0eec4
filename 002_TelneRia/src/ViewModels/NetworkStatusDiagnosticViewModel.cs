/*
 * Shows a device's latest signal reading from the diagnostic data the base class loads.
 * onDataLoaded picks the newest value and fills LastValue and LastUpdate, whose setters notify the
 * bindings. Until a reading arrives, both texts show the translated "not available" string.
 */
using System;
using System.Globalization;
using System.Linq;
using Telneria.Helpers;
using Telneria.Models.Api;

namespace Telneria.ViewModels
{
    /// <summary>
    /// The cloud widget of a device's signal power: the last signal reading sent to the server.
    /// </summary>
    public class NetworkStatusDiagnosticViewModel : DiagnosticViewModel
    {
        private double? _lastValue;
        private string _lastUpdate = TranslationHelper.Translate("generic_na");

        public NetworkStatusDiagnosticViewModel(DiagnosticType diagnosticType, string equipmentGuid, TimeZoneInfo equipmentTimeZone)
            : base(new DiagnosticTypeAlarmConfig(diagnosticType, null), equipmentGuid, equipmentTimeZone)
        {
        }

        /// <summary>
        /// The last signal reading (first parameter of the last value), or null.
        /// </summary>
        public double? LastValue
        {
            get => _lastValue;
            set { SetValue(ref _lastValue, value); OnPropertyChanged(nameof(SignalText)); }
        }

        public string SignalText => LastValue == null ? TranslationHelper.Translate("generic_na")
            : Math.Round(LastValue.Value).ToString(CultureInfo.InvariantCulture) + "%";

        public string LastUpdate
        {
            get => _lastUpdate;
            set => SetValue(ref _lastUpdate, value);
        }

        protected override void onDataLoaded()
        {
            // Flattens the values of every diagnostic, keeps those with a reading and a start
            // date, and sorts them by parsed start date so the last one is the newest; of values
            // dated 10:00 and 10:05, the 10:05 one is kept.
            var last = (Data?.list ?? new System.Collections.Generic.List<Diagnostic>())
                .Where(d => d.values != null)
                .SelectMany(d => d.values)
                .Where(v => v != null && v.param1 != null && v.beginDate != null)
                .OrderBy(v => DateUtils.ParseIso8601(v.beginDate))
                .LastOrDefault();
            // With no usable reading, the previously shown value and date stay as they were.
            if (last == null)
            {
                return;
            }

            LastValue = last.param1;
            var date = DateUtils.ParseIso8601(last.beginDate);
            // The date is converted to the equipment's time zone when one is known; otherwise it
            // is shown as parsed.
            LastUpdate = DateUtils.FormatDateWithTime(_equipmentTimeZone == null ? date : TimeZoneInfo.ConvertTime(date, _equipmentTimeZone), false, false);
        }
    }
}

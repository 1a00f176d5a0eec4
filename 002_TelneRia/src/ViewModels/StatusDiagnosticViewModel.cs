using System;
using System.Globalization;
using System.Linq;
using Telneria.Helpers;
using Telneria.Models.Api;

namespace Telneria.ViewModels
{
    /// <summary>
    /// The cloud widget of a door or input switch: how many times it was activated over the last
    /// six hours and for how many minutes in total.
    /// </summary>
    public class StatusDiagnosticViewModel : DiagnosticViewModel
    {
        private int _activations;
        private int _activationMinutes;
        private string _lastUpdate = TranslationHelper.Translate("generic_na");

        public StatusDiagnosticViewModel(DiagnosticTypeAlarmConfig diagnosticType, string equipmentGuid, TimeZoneInfo equipmentTimeZone)
            : base(diagnosticType, equipmentGuid, equipmentTimeZone)
        {
        }

        public int Activations
        {
            get => _activations;
            set => SetValue(ref _activations, value);
        }

        public string ActivationsText => TranslationHelper.Translate(
            DiagnosticTypeAlarmConfig.DiagnosticType.isDoorStatusSwitch() ? "widget_door_status_openings" : "widget_status_activations");

        public int ActivationMinutes
        {
            get => _activationMinutes;
            set => SetValue(ref _activationMinutes, value);
        }

        /// <summary>
        /// The time of the last reading, in the equipment's time zone.
        /// </summary>
        public string LastUpdate
        {
            get => _lastUpdate;
            set => SetValue(ref _lastUpdate, value);
        }

        /// <summary>
        /// An activation is a value whose first parameter is 1 (open / on); its duration is in seconds.
        /// </summary>
        protected override void onDataLoaded()
        {
            var values = (Data?.list ?? new System.Collections.Generic.List<Diagnostic>())
                .Where(d => d.values != null)
                .SelectMany(d => d.values)
                .Where(v => v != null && !v.IsEmpty())
                .ToList();

            var activations = values.Where(v => v.param1 == 1).ToList();
            Activations = activations.Count;
            ActivationMinutes = (int)Math.Round(activations.Sum(v => v.duration ?? 0) / 60.0);

            var last = values.Where(v => v.beginDate != null).Select(v => DateUtils.ParseIso8601(v.beginDate)).DefaultIfEmpty().Max();
            if (last != default(DateTime))
            {
                var local = _equipmentTimeZone == null ? last : TimeZoneInfo.ConvertTime(last, _equipmentTimeZone);
                LastUpdate = DateUtils.FormatDateWithTime(local, false, false);
            }
        }
    }
}

/*
 * Turns a loaded history of temperature readings into chart data. It converts each reading to the
 * user's unit, tracks the lowest and highest, builds dated points and picks padded axis bounds.
 * When the series has a HACCP configuration, the axis is widened to include its limits and hot and
 * cold bands are added. The constructor takes the alarm state from the diagnostic's alarm
 * configuration. onDataLoaded sets MaxValue and MinValue, which drive Interval, before HasData and
 * TData.
 */
using System;
using System.Collections.Generic;
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.Haccp;

namespace Telneria.ViewModels
{
    public class TemperatureWidgetViewModel : DiagnosticViewModel
    {
        private TemperatureWidgetViewModel.StripLineDimensions _coldStripLine;
        private bool _hasData;
        private bool _hasHaccp;
        private TemperatureWidgetViewModel.StripLineDimensions _hotStripLine;
        private double? _maxValue;
        private double? _minValue;
        private List<TemperatureWidgetViewModel.TemperatureValue> _tData;
        /// <summary>
        /// Present only when the diagnostic has an alarm configuration; the cast throws
        /// InvalidCastException if that configuration yields another settings type.
        /// </summary>
        private readonly Telneria.ViewModels.AlarmsConfiguration.TemperatureProveAlarmParametersSettingsViewModel _temperatureAlarmSettings;

        public TemperatureWidgetViewModel(DiagnosticTypeAlarmConfig diagnosticType, string equipmentGuid, TimeZoneInfo equipmentTimeZone) : base(diagnosticType, equipmentGuid, equipmentTimeZone)
        {
            if (diagnosticType.AlarmConfig != null)
            {
                this._temperatureAlarmSettings = (Telneria.ViewModels.AlarmsConfiguration.TemperatureProveAlarmParametersSettingsViewModel)diagnosticType.AlarmConfig.GetAlarmParametersSettingsViewModel();
            }
        }

        public bool HasAlarm
        {
            get
            {
                return this._temperatureAlarmSettings != null;
            }
        }

        /// <summary>
        /// Null without alarm settings; otherwise an image name chosen by whether the alarm is
        /// active.
        /// </summary>
        public string Image
        {
            get
            {
                if (this._temperatureAlarmSettings == null)
                {
                    return null;
                }
                if (this._temperatureAlarmSettings.Active)
                {
                    return "alarm_on";
                }
                return "alarm_off";
            }
        }

        public string RaiseConditions
        {
            get
            {
                if (this._temperatureAlarmSettings == null)
                {
                    return null;
                }
                return this._temperatureAlarmSettings.RaiseConditions;
            }
        }

        public TemperatureWidgetViewModel.StripLineDimensions HotStripline
        {
            get
            {
                return this._hotStripLine;
            }
            set
            {
                this.SetValue<TemperatureWidgetViewModel.StripLineDimensions>(ref this._hotStripLine, value, "HotStripline");
            }
        }

        public TemperatureWidgetViewModel.StripLineDimensions ColdStripline
        {
            get
            {
                return this._coldStripLine;
            }
            set
            {
                this.SetValue<TemperatureWidgetViewModel.StripLineDimensions>(ref this._coldStripLine, value, "ColdStripline");
            }
        }

        public List<TemperatureWidgetViewModel.TemperatureValue> TData
        {
            get
            {
                return this._tData;
            }
            set
            {
                this.SetValue<List<TemperatureWidgetViewModel.TemperatureValue>>(ref this._tData, value, "TData");
            }
        }

        public bool HasData
        {
            get
            {
                return this._hasData;
            }
            set
            {
                this.SetValue<bool>(ref this._hasData, value, "HasData");
            }
        }

        public double? MaxValue
        {
            get
            {
                return this._maxValue;
            }
            set
            {
                this.SetValue<double?>(ref this._maxValue, value, "MaxValue");
                // Interval is derived from both bounds, so a change to either one must announce
                // it.
                base.OnPropertyChanged("Interval");
            }
        }

        public double? MinValue
        {
            get
            {
                return this._minValue;
            }
            set
            {
                this.SetValue<double?>(ref this._minValue, value, "MinValue");
                base.OnPropertyChanged("Interval");
            }
        }

        /// <summary>
        /// Returns 1 until both bounds exist; otherwise round(span / 5 + 1). For example, Max 12
        /// and Min -3 give 15 / 5 + 1 = 4. Math.Round uses banker's rounding, so a span of 7.5
        /// gives 2.5, which rounds to 2.
        /// </summary>
        public double Interval
        {
            get
            {
                if (this.MaxValue == null || this.MinValue == null)
                {
                    return 1.0;
                }
                double valueOrDefault = (MaxValue - MinValue).GetValueOrDefault();
                return Math.Round((double)(valueOrDefault / 5.0 + 1.0));
            }
        }

        public bool HasHaccp
        {
            get
            {
                return this._hasHaccp;
            }
            set
            {
                this.SetValue<bool>(ref this._hasHaccp, value, "HasHaccp");
            }
        }

        protected override void onDataLoaded()
        {
            // Only the first series in Data.list is read; a missing or empty series marks the
            // widget as having no data and leaves the other properties as they were.
            if (this.Data == null || this.Data.list == null || this.Data.list.Count == 0 || this.Data.list[0].values == null || this.Data.list[0].values.Length == 0)
            {
                this.HasData = false;
                return;
            }
            List<TemperatureWidgetViewModel.TemperatureValue> temperatureValues = new List<TemperatureWidgetViewModel.TemperatureValue>();
            bool allEmpty = true;
            DateTime? haccpDate = null;
            JSONHaccpConfiguration haccpConfiguration = null;
            double? minTemperature = null;
            double? maxTemperature = null;
            foreach (DiagnosticValue diagnosticValue in this.Data.list[0].values)
            {
                // getTemperatureValue returns the raw Celsius reading, which is converted before
                // the extremes are compared. An empty reading still adds a point, with a null
                // value, so time gaps stay on the chart.
                double? temperature = this.getTemperatureValue(diagnosticValue);
                if (temperature.HasValue)
                {
                    temperature = AppSettingsHelper.GetTemperatureValueFromCelsius(temperature.Value);
                    if (!minTemperature.HasValue || temperature < minTemperature)
                    {
                        minTemperature = temperature;
                    }
                    if (!maxTemperature.HasValue || temperature > maxTemperature)
                    {
                        maxTemperature = temperature;
                    }
                }
                if (allEmpty && temperature.HasValue)
                {
                    allEmpty = false;
                }
                DateTime date = DateUtils.ParseZoned(diagnosticValue.beginDate);
                // The configuration taken here is always the series' own, so after the loop it is
                // non-null exactly when the series has one, provided there was at least one
                // reading.
                if (this.Data.list[0].haccpConfiguration != null)
                {
                    if (haccpConfiguration == null || date > haccpDate)
                    {
                        haccpDate = date;
                        haccpConfiguration = this.Data.list[0].haccpConfiguration;
                    }
                }
                temperatureValues.Add(new TemperatureWidgetViewModel.TemperatureValue(date, temperature));
            }
            if (haccpConfiguration != null)
            {
                double haccpMin = AppSettingsHelper.GetTemperatureValueFromCelsius(haccpConfiguration.minTemperature);
                double haccpMax = AppSettingsHelper.GetTemperatureValueFromCelsius(haccpConfiguration.maxTemperature);
                // In Celsius mode, where the padding is 1 or 3, take a converted limit of 8 and a
                // converted margin of 3. A peak of 12 exceeds 11 and gives 12 + 1 = 13. A peak of
                // 9 gives max(9, 8) + 3 = 12. With no readings the comparison is false, so the
                // axis is built from the limit alone.
                if (maxTemperature > haccpMax + AppSettingsHelper.GetTemperatureValueFromCelsius(3.0))
                {
                    this.MaxValue = maxTemperature + this.getTemperatureAdditional(1.0);
                }
                else
                {
                    double upperBound = maxTemperature > haccpMax ? maxTemperature.Value : haccpMax;
                    this.MaxValue = upperBound + this.getTemperatureAdditional(3.0);
                }
                // The same rule mirrored downward: a trough far below the lower limit gets 1
                // degree of padding; otherwise the smaller of trough and limit gets 3.
                if (minTemperature < haccpMin - this.getTemperatureAdditional(3.0))
                {
                    this.MinValue = minTemperature - this.getTemperatureAdditional(1.0);
                }
                else
                {
                    double lowerBound = minTemperature < haccpMin ? minTemperature.Value : haccpMin;
                    this.MinValue = lowerBound - this.getTemperatureAdditional(3.0);
                }
                // The hot band starts at the upper limit and reaches the axis top; the cold band
                // starts at the axis bottom and reaches the lower limit.
                this.HotStripline = new TemperatureWidgetViewModel.StripLineDimensions(haccpMax, (MaxValue - haccpMax).Value, Telneria.Models.Api.Diagnostic.hotColorsTransparent[0]);
                StripLineDimensions coldStripline = new TemperatureWidgetViewModel.StripLineDimensions(this.MinValue.Value, (haccpMin - MinValue).Value, Telneria.Models.Api.Diagnostic.coldColorsTransparent[0]);
                this.ColdStripline = coldStripline;
                this.HasHaccp = true;
            }
            else
            {
                // Without HACCP limits the axis pads the extremes by 3 degrees; if every reading
                // was empty, both bounds end up null and Interval falls back to 1.
                this.MaxValue = maxTemperature + this.getTemperatureAdditional(3.0);
                this.MinValue = minTemperature - this.getTemperatureAdditional(3.0);
            }
            // The axis bounds and bands are already set by this point, but TData is replaced only
            // when at least one reading has a value.
            if (temperatureValues.Count == 0 || allEmpty)
            {
                this.HasData = false;
                return;
            }
            this.HasData = true;
            this.TData = temperatureValues;
        }

        /// <summary>
        /// Converts a temperature difference, not an absolute temperature, so Fahrenheit scales by
        /// 9/5 with no 32 offset; for example, 3 becomes 5.4.
        /// </summary>
        private double? getTemperatureAdditional(double degreesInCelsius)
        {
            if (AppSettingsHelper.IsCelsiusOn)
            {
                return new double?(degreesInCelsius);
            }
            return new double?(degreesInCelsius * 9.0 / 5.0);
        }

        /// <summary>
        /// param2 wins when it has a value and param1 is the fallback; null or empty readings give
        /// null.
        /// </summary>
        private double? getTemperatureValue(DiagnosticValue diagnosticValue)
        {
            if (diagnosticValue == null || diagnosticValue.IsEmpty())
            {
                return null;
            }

            if (!diagnosticValue.param2.HasValue)
            {
                return diagnosticValue.param1;
            }
            return diagnosticValue.param2;
        }

        /// <summary>
        /// Sum is computed once in the constructor as Start + Width, so changing Start or Width
        /// afterwards does not update it.
        /// </summary>
        public class StripLineDimensions
        {
            public StripLineDimensions(double start, double width, string color)
            {
                this.Start = start;
                this.Width = width;
                this.Color = color;
                this.Sum = start + width;
            }

            public double Start { get; set; }

            public double Width { get; set; }

            public string Color { get; set; }

            public double Sum { get; set; }
        }

        /// <summary>
        /// Inheriting Tuple gives value equality on date and value, while CompareTo orders points
        /// by Date alone.
        /// </summary>
        public class TemperatureValue : Tuple<DateTime, double?>, IComparable<TemperatureValue>
        {
            public DateTime Date
            {
                get
                {
                    return base.Item1;
                }
            }

            public double? Value
            {
                get
                {
                    return base.Item2;
                }
            }

            public string ValueAndMeasureUnit
            {
                get
                {
                    // A null Value formats as an empty string, which leaves just a space before
                    // the unit text.
                    return string.Format("{0} {1}", this.Value, AppSettingsHelper.TemperatureUnitOfMeasureText);
                }
            }

            public TemperatureValue(DateTime date, double? value) : base(date, value)
            {
            }

            public override string ToString()
            {
                return string.Format("[DATE : {0}, VAL: {1} ]", this.Date, this.Value);
            }

            public int CompareTo(TemperatureWidgetViewModel.TemperatureValue obj)
            {
                return this.Date.CompareTo(obj.Date);
            }
        }
    }
}

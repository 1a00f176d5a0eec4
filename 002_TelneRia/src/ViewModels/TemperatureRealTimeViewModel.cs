/*
 * HaccpThresholds keeps temperature limits in Celsius and converts them to the user's unit each
 * time they are read. TemperatureRealTimeViewModel extends the live diagnostic model: it formats
 * each new value as text and holds thermometer layout widths. When thresholds exist, it asks
 * PageBuilder to redraw the bar after every value change. PageBuilder must therefore be assigned
 * before values start arriving whenever thresholds were given.
 */
using System;
using Telneria.Helpers;
using Telneria.Pages.Equipment.Widget;

namespace Telneria.ViewModels
{
    public class HaccpThresholds
    {
        /// <summary>
        /// Both fields are stored in Celsius; conversion happens in Min and Max at read time, so a
        /// change of the unit setting is reflected on the next read.
        /// </summary>
        private readonly double _max;
        private readonly double _min;

        public HaccpThresholds(double min, double max)
        {
            _min = min;
            _max = max;
        }

        /// <summary>
        /// Min value in the right measure unit
        /// </summary>
        public double Min => AppSettingsHelper.GetTemperatureValueFromCelsius(_min);
        /// <summary>
        /// Max value in the right measure unit
        /// </summary>
        public double Max => AppSettingsHelper.GetTemperatureValueFromCelsius(_max);

        public string MaxText
        {
            // The value is rounded to two decimals before formatting, so 4.567 becomes "4.57"
            // followed by the unit text; ToString uses the current culture.
            get => Math.Round(Max, 2).ToString() + AppSettingsHelper.TemperatureUnitOfMeasureText;
        }

        public string MinText
        {
            get => Math.Round(Min, 2).ToString() + AppSettingsHelper.TemperatureUnitOfMeasureText;
        }
    }

    public class TemperatureRealTimeViewModel : LiveDiagnosticViewModel
    {
        private bool _withHACCP;
        /// <summary>
        /// These starting widths only apply until SetWidth replaces them.
        /// </summary>
        private double? _boxViewThermometerWidth = 130;
        private double? _frameThermometerWidth = 130;
        private double? _GWidthColor = 10;
        private double? _GWidthColorWhite = 30;
        private string _temperatureText = string.Empty;
        private bool _withoutHACCP = true;

        public TemperatureRealTimeViewModel(BleDiagnosticConfiguration _diagnosticConfiguration, HaccpThresholds haccpThresholds)
            : base(_diagnosticConfiguration)
        {
            HaccpThresholds = haccpThresholds;
            // The two flags are set as opposites here from whether thresholds were supplied;
            // onValueChange uses WithHACCP to decide whether to redraw the bar.
            WithoutHACCP = haccpThresholds == null;
            WithHACCP = !WithoutHACCP;
        }

        public double? GWidthColor
        {
            get
            {
                return _GWidthColor;
            }
            set
            {
                SetValue(ref _GWidthColor, value);
            }
        }

        public double? GWidthColorWhite
        {
            get
            {
                return _GWidthColorWhite;
            }
            set
            {
                SetValue(ref _GWidthColorWhite, value);
            }
        }

        public double? BoxViewThermometerWidth
        {
            get
            {
                return _boxViewThermometerWidth;
            }
            set
            {
                SetValue(ref _boxViewThermometerWidth, value);
            }
        }

        public double? FrameThermometerWidth
        {
            get
            {
                return _frameThermometerWidth;
            }
            set
            {
                SetValue(ref _frameThermometerWidth, value);
            }
        }

        public bool WithoutHACCP
        {
            get => _withoutHACCP;
            set => SetValue(ref _withoutHACCP, value);
        }

        public bool WithHACCP
        {
            get => _withHACCP;
            set => SetValue(ref _withHACCP, value);
        }

        public string TemperatureText
        {
            get => _temperatureText;
            set => SetValue(ref _temperatureText, value);
        }

        public string WidgetIcon
        {
            get => "temperature_icon";
            private set { }
        }

        public HaccpThresholds HaccpThresholds
        {
            get;
        }

        public TemperatureRealTimeWidget PageBuilder { get; internal set; }

        /// <summary>
        /// The widths come from a fixed frame of 160, not from widthApp. Trace: 160/13 ≈ 12.31, the
        /// white width is twice that ≈ 24.62, and the box is 24.62 + 10 × 12.31 ≈ 147.69.
        /// </summary>
        public void SetWidth(double widthApp)
        {
            FrameThermometerWidth = 160;
            GWidthColor = FrameThermometerWidth / 13;
            GWidthColorWhite = GWidthColor * 2;
            BoxViewThermometerWidth = GWidthColorWhite + (GWidthColor * 10);
        }

        /// <summary>
        /// The base handles the change first, so Value is already current here. A missing value
        /// shows the translated placeholder in upper case; any other value is printed unrounded
        /// with the unit text.
        /// </summary>
        protected override void onValueChange()
        {
            base.onValueChange();
            if (!Value.HasValue)
                TemperatureText = TranslationHelper.Translate("generic_na").ToUpper();
            else
                TemperatureText = Value.ToString() + AppSettingsHelper.TemperatureUnitOfMeasureText;
            if(WithHACCP)
            {
                // PageBuilder is dereferenced here, so with thresholds present it must be set
                // before the first value change.
                PageBuilder.SetUpBar();
            }
        }
    }
}

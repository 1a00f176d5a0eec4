/*
 * Holds one input's calibration state: the latest temperature, the user's offset with its range
 * check, and the display strings that combine them in the user's temperature unit. It also exposes
 * the register codes used to read the temperature and write the offset over BLE.
 */
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;
using System.Linq;

namespace Telneria.ViewModels.EquipmentPageVM.Calibration
{
    public class CalibrationInfo : BaseViewModel
    {
        private readonly DataConfiguration _dataConfiguration;
        private readonly Validator _validator;

        private double _offset;
        private double _temperature;
        private string _temperatureWithOffsetWithUm;
        private string _temperatureWithUm;
        private bool _validOffset;

        public CalibrationInfo(
            DataConfiguration dataConfiguration,
            Validator validator
        )
        {
            _dataConfiguration = dataConfiguration;
            _validator = validator;
            ValidOffset = true;
        }

        public string InputName => _dataConfiguration.dataSource.name;
        public string DiagnosticTypeName => _dataConfiguration.bleDiagnosticType.name;
        public string SourceGuid => _dataConfiguration.dataSource.guid;

        public double Temperature
        {
            get => _temperature;
            private set => SetValue(ref _temperature, value);
        }

        public double Offset
        {
            get => _offset;
            private set => SetValue(ref _offset, value);
        }

        public string TemperatureWithUm
        {
            get => _temperatureWithUm;
            private set => SetValue(ref _temperatureWithUm, value);
        }

        public string TemperatureWithOffsetWithUm
        {
            get => _temperatureWithOffsetWithUm;
            private set => SetValue(ref _temperatureWithOffsetWithUm, value);
        }

        public bool ValidOffset
        {
            get => _validOffset;
            set => SetValue(ref _validOffset, value);
        }

        public int DiagnosticBleCode => _dataConfiguration.bleDiagnosticPosition;
        /// <summary>
        /// First throws InvalidOperationException if no alarm parameter has the CALIBRATION_VALUE
        /// meaning.
        /// </summary>
        public int CalibrationBleCode => _dataConfiguration.alarms.@params
            .First(param => param.meaning == "CALIBRATION_VALUE").bleCode;

        public void ChangeOffset(double value)
        {
            // The inclusive range check only sets ValidOffset; an out-of-range value is still
            // stored and shown.
            ValidOffset = IsValidOffset(value);
            Offset = value;
            var computedValue = Temperature + Offset;
            TemperatureWithOffsetWithUm =
                $"{computedValue} {AppSettingsHelper.TemperatureUnitOfMeasureText}";
        }

        private bool IsValidOffset(double value)
        {
            return value >= _validator.minValue && value <= _validator.maxValue;
        }

        public void ChangeTemperature(double value)
        {
            Temperature = value;
            var computedValue = Temperature + Offset;
            TemperatureWithOffsetWithUm =
                $"{computedValue} {AppSettingsHelper.TemperatureUnitOfMeasureText}";
            TemperatureWithUm =
                $"{Temperature} {AppSettingsHelper.TemperatureUnitOfMeasureText}";
        }

        /// <summary>
        /// Converts the offset to tenths of a degree Celsius, truncating toward zero. With Celsius
        /// on, 1.25 gives 12; otherwise the offset is first scaled by 5/9 with no 32 shift, so 9
        /// gives 50.
        /// </summary>
        public short GetOffsetForBle()
        {
            if (AppSettingsHelper.IsCelsiusOn)
            {
                return (short)(Offset * 10);
            }

            return (short)((Offset * 5 / 9) * 10);
        }
    }
}

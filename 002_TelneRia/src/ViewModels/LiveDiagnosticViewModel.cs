/*
 * Turns a raw integer BLE reading into the value shown by one diagnostic widget. SetValue chooses
 * a conversion from the configuration's unit string and writes Value. The Value setter raises
 * change notification and then calls the overridable onValueChange hook, so subclasses react after
 * every assignment, including null.
 */
using Telneria.Helpers;
using Telneria.Models.Api;
using System;

namespace Telneria.ViewModels
{
    public class LiveDiagnosticViewModel : BaseViewModel
    {
        public double? _value;

        public LiveDiagnosticViewModel(BleDiagnosticConfiguration diagnosticConfiguration)
        {
            DiagnosticConfiguration = diagnosticConfiguration;
        }

        public BleDiagnosticConfiguration DiagnosticConfiguration  { get; set; }

        public double? Value
        {
            get => _value;
            set
            {
                SetValue(ref _value, value);
                onValueChange();
            }
        }

        public virtual string WidgetTitle {
            get {
                return DiagnosticConfiguration.diagnosticType.name.ToUpper();
            }
        }

        /// <summary>
        /// Empty by default; the Value setter calls it after notifying, so overrides see the new
        /// value already stored.
        /// </summary>
        protected virtual void onValueChange()
        {

        }

        public void SetValue(int value)
        {
            // A null unit, "status" and any unrecognised unit all store the raw integer unchanged.
            if (DiagnosticConfiguration.bleUnitOfMeasure != null) {
                if (DiagnosticConfiguration.bleUnitOfMeasure == "status") {
                    Value = value;
                } else if (DiagnosticConfiguration.bleUnitOfMeasure == "celsius_from_zero") {
                    // Example: raw 2981 gives 298.1 - 273 = 25.1, rounded to two decimals.
                    double celsiusValue = Math.Round(value / 10.0 - 273,2);
                    // Readings outside -45..100 become null instead of a number; in-range values
                    // pass through AppSettingsHelper.GetTemperatureValueFromCelsius.
                    if (celsiusValue > 100 || celsiusValue < -45) {
                        Value = null;
                    } else {
                        Value = AppSettingsHelper.GetTemperatureValueFromCelsius(celsiusValue);
                    }
                } else {
                    Value = value;
                }
            } else {
                Value = value;
            }
        }
    }
}

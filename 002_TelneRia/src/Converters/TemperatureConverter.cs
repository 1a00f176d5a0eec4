using System;
using Telneria.Helpers;

namespace Telneria.Converters
{
    /// <summary>
    /// Converts a temperature between the units the back-end and the device name: "CELSIUS",
    /// "FAHRENHEIT" and "TENTH_OF_KELVIN" (upper or lower case, or the symbols °C/°F).
    /// </summary>
    public static class TemperatureConverter
    {
        /// <summary>
        /// value read in fromUnit, given back in toUnit; null stays null, and an unknown unit is
        /// taken as Celsius.
        /// </summary>
        public static double? ConvertTemperatureForUser(double? value, string fromUnit, string toUnit)
        {
            if (value == null)
            {
                return null;
            }

            var celsius = ToCelsius(value.Value, fromUnit);
            return FromCelsius(celsius, toUnit);
        }

        private static double ToCelsius(double value, string unit)
        {
            switch (Normalize(unit))
            {
                case "FAHRENHEIT":
                    return UnitOfMeasurementHelper.FromFahrenheitToCelsius(value);
                case "TENTH_OF_KELVIN":
                    return UnitOfMeasurementHelper.FromTenthOfKelvinToCelsius(value);
                default:
                    return value;
            }
        }

        private static double FromCelsius(double value, string unit)
        {
            switch (Normalize(unit))
            {
                case "FAHRENHEIT":
                    return UnitOfMeasurementHelper.FromCelsiusToFahrenheit(value);
                case "TENTH_OF_KELVIN":
                    return UnitOfMeasurementHelper.FromCelsiusToTenthOfKelvin(value);
                default:
                    return value;
            }
        }

        private static string Normalize(string unit)
        {
            var u = (unit ?? "CELSIUS").Trim().ToUpperInvariant();
            if (u == "°F" || u == "F")
            {
                return "FAHRENHEIT";
            }
            if (u == "°C" || u == "C")
            {
                return "CELSIUS";
            }
            return u;
        }
    }
}

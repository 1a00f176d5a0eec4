/*
 * Converts distances between kilometres and miles, and temperatures among Fahrenheit, Celsius,
 * kelvin and tenths of a kelvin. The tenth-of-kelvin methods work through the kelvin methods.
 */
namespace Telneria.Helpers
{
    public static class UnitOfMeasurementHelper
    {
        public static double FromKmToMiles(double km)
        {
            return 0.621371 * km;
        }

        public static double FromMilesToKm(double miles)
        {
            return miles / 0.621371;
        }

        public static double FromFahrenheitToCelsius(double value)
        {
            // 5.0 keeps the division in floating point; for example, 212 gives 100.
            return (value - 32) * (5.0 / 9);
        }

        public static double FromCelsiusToFahrenheit(double value)
        {
            return value * 1.8 + 32;
        }

        public static double FromTenthOfKelvinToCelsius(double value)
        {
            // Example: 2981.5 tenths gives 298.15 K, which gives 25 °C.
            return FromKelvinToCelsius(value / 10);
        }

        public static double FromCelsiusToTenthOfKelvin(double value)
        {
            return FromCelsiusToKelvin(value) * 10;
        }

        public static double FromCelsiusToKelvin(double value)
        {
            return value + 273.15;
        }

        public static double FromKelvinToCelsius(double value)
        {
            return value - 273.15;
        }
    }
}

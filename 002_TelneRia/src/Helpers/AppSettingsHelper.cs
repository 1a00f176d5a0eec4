/*
 * Stores the chosen distance and temperature units in persistent settings through the
 * cross-platform settings plugin. Each unit is a string read with a default, KM or CELSIUS, when
 * nothing is stored. Flag properties compare the stored string, and the text and conversion
 * helpers build on those flags to turn metric source values into the chosen unit.
 */
using System;
using System.Collections.Generic;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.Helpers
{
    public static class AppSettingsHelper
    {
        public static ISettings AppSettings => CrossSettings.Current;

        static readonly string DistanceUmKey = "DISTANCE_UM";
        static readonly string DistanceUmDefault = "KM";
        /// <summary>
        /// The setter stores any string unchanged; only "KM" and "MILES" are recognized by the
        /// flags below.
        /// </summary>
        public static string DistanceUnitOfMeasure
        {
            get
            {
                return AppSettings.GetValueOrDefault(DistanceUmKey, DistanceUmDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(DistanceUmKey, value);
            }
        }

        static readonly string TemperatureUmKey = "TEMPERATURE_UM";
        static readonly string TemperatureUmDefault = "CELSIUS";
        public static string TemperatureUnitOfMeasure
        {
            get
            {
                return AppSettings.GetValueOrDefault(TemperatureUmKey, TemperatureUmDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(TemperatureUmKey, value);
            }
        }

        /// <summary>
        /// An exact, case-sensitive match, so any stored value other than "CELSIUS" reads as not
        /// Celsius.
        /// </summary>
        public static bool IsCelsiusOn
        {
            get
            {
                return TemperatureUnitOfMeasure.Equals("CELSIUS");
            }
        }

        public static bool IsFahrenheitOn
        {
            get
            {
                return TemperatureUnitOfMeasure.Equals("FAHRENHEIT");
            }
        }

        /// <summary>
        /// Every value that is not "CELSIUS" shows °F, including an unrecognized stored string.
        /// </summary>
        public static string TemperatureUnitOfMeasureText
        {
            get 
            { 
                if(IsCelsiusOn) { return "°C"; }
                else { return "°F"; }
            }
        }

        /// <summary>
        /// Likewise, every value that is not "KM" shows miles.
        /// </summary>
        public static string DistanceUnitOfMeasureText
        {
            get 
            { 
                if(IsKmOn) { return "km"; }
                else { return "mi"; }
            }
        }

        static readonly string LocaleKey = "LOCALE";

        public static bool IsKmOn
        {
            get
            {
                return DistanceUnitOfMeasure.Equals("KM");
            }
        }
        public static bool IsMilesOn
        {
            get
            {
                return DistanceUnitOfMeasure.Equals("MILES");
            }
        }

        /// <summary>
        /// Input is always Celsius; it converts only when Celsius is not the chosen unit.
        /// </summary>
        public static double GetTemperatureValueFromCelsius(double value)
        {
            if(IsCelsiusOn) { return value; }
            return UnitOfMeasurementHelper.FromCelsiusToFahrenheit(value);
        }

        /// <summary>
        /// Any unit other than KM is treated as miles: 100 km becomes about 62.15.
        /// </summary>
        public static double GetDistanceValueFromKm(double km)
        {
            if(IsKmOn) { return km; }
            // Checking Kilometer vs Miles - 1.609 kilometers in 1 mile
            return km/1.609;
        }

        /// <summary>
        /// Falls back to FAHRENHEIT for any value other than "CELSIUS", matching the text and
        /// conversion helpers.
        /// </summary>
        public static AppSettingsViewModel.UnitOfMeasure GetTemperatureUnitOfMeasure()        
        {
            if(IsCelsiusOn) { return AppSettingsViewModel.UnitOfMeasure.CELSIUS; }
            return AppSettingsViewModel.UnitOfMeasure.FAHRENHEIT;
        }
    }
}

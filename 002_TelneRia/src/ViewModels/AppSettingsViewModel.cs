/*
 * Holds the state of the app settings screen. Unit toggles are read from AppSettingsHelper when
 * the view model is created. OnChangeCommand writes the chosen distance and temperature units back
 * and reopens the flyout menu, and Languages lists the translated language options.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Telneria.Helpers;
using Telneria.Pages.Main;
using Xamarin.Forms;

namespace Telneria.ViewModels
{
    public class AppSettingsViewModel : BaseViewModel
    {
        public enum UnitOfMeasure
        {
            CELSIUS,
            FAHRENHEIT
        }

        /// <summary>
        /// These strings are the values stored as the temperature and distance units.
        /// </summary>
        public const string CELSIUS = "CELSIUS";
        public const string FAHRENHEIT = "FAHRENHEIT";
        public const string KM = "KM";
        public const string MILES = "MILES";

        public AppSettingsViewModel()
        {
            this.OnChangeCommand = new Command(new Action(this.OnChange));
            // Each language tuple's first item serves as both locale and image, and its second
            // item is a translation key for the display name. No option is marked current.
            this.Languages = new ObservableCollection<LanguageOption>(from e in TranslationHelper.Languages select new LanguageOption(e.Item1, TranslationHelper.Translate(e.Item2), e.Item1, false));
        }

        public bool IsCelsiusOnBind { get; set; } = AppSettingsHelper.IsCelsiusOn;
        public bool IsFahrenheitOnBind { get; set; } = AppSettingsHelper.IsFahrenheitOn;
        public bool IsKmOnBinding { get; set; } = AppSettingsHelper.IsKmOn;
        public bool IsMilesOnBinding { get; set; } = AppSettingsHelper.IsMilesOn;
        public ObservableCollection<LanguageOption> Languages { get; set; }
        public Command OnChangeCommand { get; set; }

        /// <summary>
        /// If neither toggle of a pair is on, an empty string is stored for that unit rather than
        /// null.
        /// </summary>
        private void OnChange()
        {
            AppSettingsHelper.DistanceUnitOfMeasure = GetDistanceUnit() ?? "";
            AppSettingsHelper.TemperatureUnitOfMeasure = GetTemperatureUnit() ?? "";
            App.NavigationService.PushToStartOfModal(new FlyoutMenuPage());
        }

        /// <summary>
        /// Celsius takes precedence, so if both toggles are true the result is CELSIUS; when
        /// neither is on, the result is null.
        /// </summary>
        private string GetTemperatureUnit()
        {
            if (IsCelsiusOnBind)
            {
                return CELSIUS;
            }

            if (IsFahrenheitOnBind)
            {
                return FAHRENHEIT;
            }

            return null;
        }

        /// <summary>
        /// Kilometres take precedence over miles in the same way, with null when neither toggle is
        /// on.
        /// </summary>
        private string GetDistanceUnit()
        {
            if (IsKmOnBinding)
            {
                return KM;
            }

            if (IsMilesOnBinding)
            {
                return MILES;
            }

            return null;
        }
    }

    public class LanguageOption
    {
        public LanguageOption(string locale, string name, string image, bool isCurrent)
        {
            this.Locale = locale;
            this.Name = name;
            this.Image = image;
            this.IsCurrent = isCurrent;
        }

        public string Locale { get; }
        public string Name { get; }
        public string Image { get; }
        public bool IsCurrent { get; }
    }
}

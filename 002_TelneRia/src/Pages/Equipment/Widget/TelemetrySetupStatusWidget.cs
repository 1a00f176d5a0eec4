/*
 * Shows where the plant of an equipment stands according to the server. The constructor starts a
 * request for the plant by its guid, and a spinner runs until the answer arrives. The answer is
 * then written on the main thread into Plant and into two labels: the location name and its
 * coordinates. When no plant comes back, an unknown text is shown instead.
 */
using Telneria.Helpers;
using Telneria.Models.Api.Plants;
using Telneria.Services.Data.RestApi.network;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.Widget
{
    /// <summary>
    /// The telemetry set-up of the plant an equipment is installed in, as the server knows it: the
    /// location it belongs to and its registered position.
    /// </summary>
    public class TelemetrySetupStatusWidget : ContentView
    {
        private readonly Label _location = new Label();
        private readonly Label _position = new Label { FontSize = 12 };
        private readonly ActivityIndicator _loading = new ActivityIndicator { IsRunning = true };

        public TelemetrySetupStatusWidget(string plantGuid)
        {
            PlantGuid = plantGuid;
            Content = new Frame
            {
                Margin = new Thickness(10, 5),
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label { FontAttributes = FontAttributes.Bold, Text = TranslationHelper.Translate("telemetry_setup_status_title").ToUpper() },
                        _loading,
                        _location,
                        _position
                    }
                }
            };
            // Not awaited, so the widget is shown at once and Plant stays null until the request
            // ends.
            Load();
        }

        public string PlantGuid { get; }

        /// <summary>
        /// The plant as loaded, or null while loading or when it could not be loaded.
        /// </summary>
        public PlantCore Plant { get; private set; }

        private async void Load()
        {
            var response = await ApiService.Get<PlantCore>(UriGenerator.GetPlantsUrl(PlantGuid));
            Device.BeginInvokeOnMainThread(() =>
            {
                // The spinner stops and hides whether or not a plant came back.
                _loading.IsRunning = false;
                _loading.IsVisible = false;
                Plant = response.Response;
                // With no plant, the position label keeps its empty text.
                if (Plant == null)
                {
                    _location.Text = TranslationHelper.Translate("telemetry_setup_status_unknown");
                    return;
                }

                _location.Text = Plant.location?.name;
                var position = Plant.location?.geoPosition;
                // Uses invariant culture with at most five decimals, e.g. 45.1234567 and 9.5 give
                // "45.12346, 9.5" in any locale.
                _position.Text = position == null
                    ? TranslationHelper.Translate("telemetry_setup_status_no_position")
                    : string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.#####}, {1:0.#####}", position.latitude, position.longitude);
            });
        }
    }
}

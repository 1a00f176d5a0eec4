/*
 * Shows the telemetry device of an equipment as a tappable card. Its title, logo, code, model name
 * and no-plan warning are bound to the view model. Both a tap on the card and a call to Tap go to
 * the view model's TappedCommand, so what a tap does is decided there and not in this widget.
 */
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.Widget
{
    /// <summary>
    /// The card of the telemetry device installed on an equipment: model logo, code and model name;
    /// a tap opens its input configuration (configurable models only).
    /// </summary>
    public class TelemetryDeviceWidget : ContentView
    {
        public TelemetryDeviceWidget(TelemetryDeviceViewModel viewModel)
        {
            BindingContext = ViewModel = viewModel;

            var title = new Label { FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, nameof(TelemetryDeviceViewModel.WidgetTitle));
            var logo = new Image { HeightRequest = 40, WidthRequest = 40 };
            logo.SetBinding(Image.SourceProperty, nameof(TelemetryDeviceViewModel.Logo));
            var code = new Label();
            // Dotted string paths reach into the nested device object; unlike nameof, they aren't
            // checked when those members are renamed.
            code.SetBinding(Label.TextProperty, "TelemetryDeviceCore.code");
            var model = new Label { FontSize = 12 };
            model.SetBinding(Label.TextProperty, "TelemetryDeviceCore.model.name");
            // The warning text is translated once here; only its visibility follows the view
            // model.
            var noPlan = new Label { TextColor = Color.Red, Text = Helpers.TranslationHelper.Translate("generic_no_plan_activated") };
            noPlan.SetBinding(IsVisibleProperty, nameof(TelemetryDeviceViewModel.HasNotActivePlan));

            var card = new Frame
            {
                Margin = new Thickness(10, 5),
                Content = new StackLayout
                {
                    Children =
                    {
                        title,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { logo, new StackLayout { Children = { code, model } } }
                        },
                        noPlan
                    }
                }
            };
            // The recognizer is attached to the whole frame, so a tap anywhere on the card counts.
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(TelemetryDeviceViewModel.TappedCommand));
            card.GestureRecognizers.Add(tap);
            Content = card;
        }

        public TelemetryDeviceViewModel ViewModel { get; }

        /// <summary>
        /// Runs what a tap on the card runs.
        /// </summary>
        public void Tap()
        {
            // Does nothing when there is no command or when it refuses to run, the same as a tap
            // that has no effect.
            if (ViewModel.TappedCommand != null && ViewModel.TappedCommand.CanExecute(null))
            {
                ViewModel.TappedCommand.Execute(null);
            }
        }
    }
}

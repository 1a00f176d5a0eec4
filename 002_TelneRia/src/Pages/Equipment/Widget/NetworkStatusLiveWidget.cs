/*
 * Shows a device's live network status as a framed card of five labels, each bound by property
 * name to the view model passed in, so their text follows that view model's change notifications.
 * Destroy detaches the view model from the card, after which the labels stop updating even though
 * ViewModel still returns it.
 */
using Telneria.Interfaces;
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.Widget
{
    /// <summary>
    /// The card of a device's live network status: network type, signal, registration and last transmission.
    /// </summary>
    public class NetworkStatusLiveWidget : ContentView, IDestroyableEntity
    {
        public NetworkStatusLiveWidget(NetworkStatusLiveDiagnosticViewModel viewModel)
        {
            // The same instance is the binding source of every label below and stays reachable
            // through ViewModel after Destroy.
            BindingContext = ViewModel = viewModel;

            var title = new Label { FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, nameof(NetworkStatusLiveDiagnosticViewModel.WidgetTitle));
            var type = new Label();
            type.SetBinding(Label.TextProperty, nameof(NetworkStatusLiveDiagnosticViewModel.NetworkType));
            var signal = new Label();
            signal.SetBinding(Label.TextProperty, nameof(NetworkStatusLiveDiagnosticViewModel.SignalText));
            var registered = new Label();
            registered.SetBinding(Label.TextProperty, nameof(NetworkStatusLiveDiagnosticViewModel.RegisteredText));
            var transmission = new Label();
            transmission.SetBinding(Label.TextProperty, nameof(NetworkStatusLiveDiagnosticViewModel.TransmissionText));

            // The title sits on top, then network type and signal share one horizontal row, then
            // registration and last transmission follow below.
            Content = new Frame
            {
                Margin = new Thickness(10, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Children =
                    {
                        title,
                        new StackLayout { Orientation = StackOrientation.Horizontal, Children = { type, signal } },
                        registered,
                        transmission
                    }
                }
            };
        }

        public NetworkStatusLiveDiagnosticViewModel ViewModel { get; }

        public void Destroy()
        {
            BindingContext = null;
        }
    }
}

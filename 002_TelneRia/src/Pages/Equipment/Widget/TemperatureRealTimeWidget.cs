using System;
using Telneria.Interfaces;
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.Widget
{
    /// <summary>
    /// A probe's live temperature: its value and, when HACCP thresholds are set, a thermometer bar
    /// with the allowed range and a marker at the current value.
    /// </summary>
    public class TemperatureRealTimeWidget : ContentView, IDestroyableEntity
    {
        private readonly TemperatureRealTimeViewModel _viewModel;
        private readonly BoxView _marker;
        private readonly AbsoluteLayout _bar;
        private readonly Label _range;

        public TemperatureRealTimeWidget(LiveDiagnosticViewModel viewModel)
        {
            _viewModel = (TemperatureRealTimeViewModel)viewModel;
            BindingContext = _viewModel;
            _viewModel.PageBuilder = this;
            _viewModel.SetWidth(Width);

            var title = new Label { FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, nameof(TemperatureRealTimeViewModel.WidgetTitle));
            var value = new Label { FontSize = 24 };
            value.SetBinding(Label.TextProperty, nameof(TemperatureRealTimeViewModel.TemperatureText));

            _marker = new BoxView { Color = Color.Black, WidthRequest = 3, HeightRequest = 16 };
            _bar = new AbsoluteLayout { HeightRequest = 16, BackgroundColor = Color.FromHex("#D62728") };
            var inRange = new BoxView { Color = Color.FromHex("#2CA02C") };
            _bar.Children.Add(inRange, new Rectangle(0.2, 0, 0.6, 1), AbsoluteLayoutFlags.All);
            _bar.Children.Add(_marker, new Rectangle(0, 0, 3, 16), AbsoluteLayoutFlags.XProportional);
            _bar.SetBinding(IsVisibleProperty, nameof(TemperatureRealTimeViewModel.WithHACCP));
            _range = new Label { FontSize = 11 };
            _range.SetBinding(IsVisibleProperty, nameof(TemperatureRealTimeViewModel.WithHACCP));

            Content = new Frame
            {
                Margin = new Thickness(10, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout { Children = { title, value, _bar, _range } }
            };

            if (_viewModel.WithHACCP)
            {
                SetUpBar();
            }
        }

        /// <summary>
        /// Where the marker stands on the bar, from 0 (left) to 1 (right); the HACCP range takes the
        /// middle 60% of the bar.
        /// </summary>
        public double MarkerPosition { get; private set; }

        /// <summary>
        /// Places the marker at the current value against the HACCP thresholds.
        /// </summary>
        public void SetUpBar()
        {
            var thresholds = _viewModel.HaccpThresholds;
            if (thresholds == null)
            {
                return;
            }

            _range.Text = thresholds.MinText + " / " + thresholds.MaxText;
            var span = thresholds.Max - thresholds.Min;
            if (!_viewModel.Value.HasValue || span <= 0)
            {
                MarkerPosition = 0.5;
            }
            else
            {
                MarkerPosition = Math.Max(0, Math.Min(1, 0.2 + 0.6 * (_viewModel.Value.Value - thresholds.Min) / span));
            }

            AbsoluteLayout.SetLayoutBounds(_marker, new Rectangle(MarkerPosition, 0, 3, 16));
        }

        public void Destroy()
        {
            _viewModel.PageBuilder = null;
        }
    }
}

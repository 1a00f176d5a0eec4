/*
 * Draws a 24-hour HACCP ring chart for one diagnostic type with SkiaSharp and fills in the legend
 * and compliance labels around it. The constructor binds the view model and builds one shared fill
 * paint. Each paint-surface event draws 15-degree hour slices in this order: hot, defrost, cold,
 * no-data, then a light-gray remainder. A white disc is then drawn in the middle to turn the pie
 * into a ring. Legends are refreshed from the paint handler, but only when a configuration manager
 * exists; otherwise the chart is swapped for a not-configured label.
 */
using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.ViewModels.EquipmentPageVM.Haccp;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Widget.HaccpWidgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HaccpWidget : ContentView
    {

        /// <summary>
        /// Source of the hour totals, percentages and configuration, read again on every redraw.
        /// </summary>
        private readonly HaccpWidgetViewModel _model;
        /// <summary>
        /// One paint is reused for every arc, and its Color is reassigned before each segment
        /// group, so the drawing order decides which color each slice gets.
        /// </summary>
        private readonly SKPaint _paint;

        public static readonly BindableProperty DiagnosticTypeProperty =
            BindableProperty.Create(nameof(DiagnosticType), typeof(DiagnosticType), typeof(HaccpWidget));

        public HaccpWidget(HaccpWidgetViewModel model)
        {
            // Set before InitializeComponent so that bindings declared in the XAML resolve against
            // the view model as soon as they are created.
            this.BindingContext = model;

            InitializeComponent();

            _model = model;
            _model.ConfigurationManager?.ColdColors.Reverse();

            // The title reads the view model's DiagnosticType once, not the bindable
            // DiagnosticType property declared below.
            Title.Text = string.Format(TranslationHelper.Translate("widget_haccp_title_extended"), _model.DiagnosticType.name).ToUpper();

            _paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = Color.Red.ToSKColor(),
                StrokeWidth = 15,
                IsAntialias = true,
            };
        }

        public DiagnosticType DiagnosticType
        {
            get => (DiagnosticType)GetValue(DiagnosticTypeProperty);
            set => SetValue(DiagnosticTypeProperty, value);
        }

        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            var canvas = args.Surface.Canvas;

            canvas.Clear();

            // Side of the largest square that fits the surface; every arc is drawn in a min-by-min
            // square anchored at the top-left corner.
            var min = args.Info.Height > args.Info.Width ? args.Info.Width : args.Info.Height;

            //Width and height are the same so this doesn't matter
            var outerRectSize = new SKRect(0, 0, min, min);
            if (_model.ConfigurationManager != null)
            {
                var hotTemps = _model.ConfigurationManager.Hot.Temperatures;
                var coldTemps = _model.ConfigurationManager.Cold.Temperatures;
                var defrostTime = _model.ConfigurationManager.DefrostOn; //no decimal ok
                var coldHours = _model.ColdHours;
                var hotHours = _model.HotHours;

                // One hour is 15 degrees (360 / 24), so this is the arc length in degrees that the
                // coloured slices will cover.
                var elapsedHours = (defrostTime + coldHours + hotHours + _model.EmptyHours) * 15f;
                var missingHours = 360 - elapsedHours;
                // Centres the unfilled gap on 270 degrees, the top of the circle. Example: 20
                // hours give 300 degrees, so the gap is 60 degrees and firstDegree is 270 - 330 =
                // -60, which means slices run from -60 to 240 and the gap from 240 to 300.
                var firstDegree = 270 - (elapsedHours + missingHours / 2);

                var start = firstDegree;
                var coldColor = Color.FromHex(Diagnostic.coldColors[0]);
                var hotColor = Color.FromHex(Diagnostic.hotColors[0]);

                // If the configured string does not parse, defrostColor keeps SKColor's default
                // value.
                SKColor.TryParse(_model.ConfigurationManager.DefrostColor, out var defrostColor);

                _paint.Color = SKColor.Parse(hotColor.ToHex());
                foreach (var item in hotTemps)
                {
                    // Each unit of item.Value becomes one 15-degree slice, and start advances
                    // after each one so that slices meet without overlapping.
                    for (var i = 0; i < item.Value; i++)
                    {
                        canvas.DrawArc(outerRectSize, start, 15, true, _paint);
                        start += 15;
                    }
                }

                _paint.Color = defrostColor;
                // Defrost is a single arc whose sweep is its hour count times 15.
                canvas.DrawArc(outerRectSize, start, 15 * defrostTime, true, _paint);
                start += 15 * defrostTime;

                _paint.Color = SKColor.Parse(coldColor.ToHex());
                foreach (var item in coldTemps)
                {
                    for (var i = 0; i < item.Value; i++)
                    {
                        canvas.DrawArc(outerRectSize, start, 15, true, _paint);
                        start += 15;
                    }
                }

                _paint.Color = Color.SlateGray.ToSKColor();
                for (var i = 0; i < _model.EmptyHours; i++)
                {
                    canvas.DrawArc(outerRectSize, start, 15, true, _paint);
                    start += 15;
                }

                _paint.Color = Color.WhiteSmoke.ToSKColor();
                // The sweep closes the circle back to firstDegree; in the example above start ends
                // at 240, giving 360 - 240 + (-60) = 60 degrees.
                canvas.DrawArc(outerRectSize, start, 360 - start + firstDegree, true, _paint);

                SetUpLegends(coldColor, hotColor, defrostColor.ToFormsColor());
            }
            else
            {
                BottomLayout.IsVisible = false;
                WidgetGrid.IsVisible = false;
                NotConfiguredLabel.IsVisible = true;
                NoDataAvailableLabel.IsVisible = false;
            }

            // in the middle draw inner circle regardless of value
            _paint.Color = Color.White.ToSKColor();
            // The inset is 10% of the surface height rather than of min, and the disc is drawn in
            // both branches.
            var innerCircleSize = 0.1f * args.Info.Height;
            var innerRectSize = new SKRect(innerCircleSize, innerCircleSize, min - innerCircleSize, min - innerCircleSize);
            canvas.DrawArc(innerRectSize, 0, 360, true, _paint);
        }


        private void SetUpLegends(Color coldColor, Color hotColor, Color defrostColor)
        {
            // Hours become whole minutes by truncation, so 1.75 h gives 105; percentages are
            // rounded up, so 33.2 gives 34.
            ColdLegend.Minutes = ((int)(_model.ColdHours * 60)).ToString() ?? "";
            ColdLegend.Percentage = Math.Ceiling(_model.ColdPercentage).ToString()! ?? "";
            ColdLegend.BoxColor = coldColor;
            HotLegend.Minutes = ((int)(_model.HotHours * 60)).ToString() ?? "";
            HotLegend.Percentage = Math.Ceiling(_model.HotPercentage).ToString() ?? "";
            HotLegend.BoxColor = hotColor;
            // The defrost and no-data legends are only made visible when their value is nonzero;
            // nothing here hides them again.
            if (_model.DefrostTime != default)
            {
                DefrostLegend.IsVisible = true;
                DefrostLegend.BoxColor = defrostColor;
                DefrostLegend.Minutes = ((int)(_model.DefrostTime * 60)).ToString() ?? "";
                DefrostLegend.Percentage = Math.Ceiling(_model.DefrostPercentage).ToString() ?? "";
            }

            if (_model.EmptyHours != default)
            {
                NALegend.IsVisible = true;
                NALegend.Minutes = ((int)(_model.EmptyHours * 60)).ToString() ?? "";
                NALegend.Percentage = Math.Ceiling(_model.EmptyPercentage).ToString() ?? "";
                NALegend.BoxColor = Color.SlateGray;
            }

            // The in-range figures are computed once and shared by the legend and the headline
            // labels.
            var minutes = ((int)(_model.InRangeHours * 60)).ToString() ?? "";
            var percentage = Math.Ceiling(_model.InRangePercentage);
            InRangeLegend.Minutes = minutes;
            InRangeLegend.Percentage = percentage.ToString() ?? "";
            PercentageLabel.Text = percentage.ToString() + "% " + TranslationHelper.Translate("generic_compliant");
            MinutesLabel.Text = minutes + " " + TranslationHelper.Translate("generic_min");

            //Emoticon base on criteria compliant vs minimum amount of time allowed w/ defrost
            var percentageOfCompliance = 100.0 * (_model.InRangeHours + _model.DefrostTime) / 24;
            // Compliance counts defrost time as compliant over a full 24 hours. For example, 20 h
            // in range plus 1.5 h of defrost gives 89.6%, which shows the neutral face; 90% or
            // more is satisfied, and below 80% is dissatisfied.
            ComplianceEmoticon.Source = percentageOfCompliance >= 90 ? "ic_sentiment_satisfied" :
                                        percentageOfCompliance >= 80 ? "ic_sentiment_neutral" : "ic_sentiment_dissatisfied";
        }
    }
}

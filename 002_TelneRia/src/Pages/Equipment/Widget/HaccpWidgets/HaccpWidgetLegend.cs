/*
 * Draws one legend row as a horizontal line of a 12 by 12 coloured box, the translated band name
 * and a value text pushed to the end. All four bindable properties share one change callback,
 * Refresh, which rewrites the three children from the current values. Setting any one of them,
 * directly or through a binding, therefore redraws the whole row. LegendKey maps the band to the
 * translation key of its name.
 */
using Telneria.Helpers;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.Widget.HaccpWidgets
{
    /// <summary>
    /// One line of the HACCP widget legend: a coloured box, the band's name, and its minutes and
    /// percentage of the last 24 hours.
    /// </summary>
    public class HaccpWidgetLegend : ContentView
    {
        /// <summary>The band a legend line stands for.</summary>
        public enum LegendCases
        {
            COMPLIANT,
            BELOW,
            ABOVE,
            NA,
            DEFROST
        }

        /// <summary>
        /// Minutes and Percentage are strings and are shown exactly as given, with no number
        /// formatting; both default to empty text.
        /// </summary>
        public static readonly BindableProperty MinutesProperty =
            BindableProperty.Create(nameof(Minutes), typeof(string), typeof(HaccpWidgetLegend), "",
                propertyChanged: (b, o, n) => ((HaccpWidgetLegend)b).Refresh());

        public static readonly BindableProperty PercentageProperty =
            BindableProperty.Create(nameof(Percentage), typeof(string), typeof(HaccpWidgetLegend), "",
                propertyChanged: (b, o, n) => ((HaccpWidgetLegend)b).Refresh());

        /// <summary>
        /// Any Color is accepted, and the box shows it unchanged whatever LegendCase is.
        /// </summary>
        public static readonly BindableProperty BoxColorProperty =
            BindableProperty.Create(nameof(BoxColor), typeof(Color), typeof(HaccpWidgetLegend), Color.FromHex("#A1D99B"),
                propertyChanged: (b, o, n) => ((HaccpWidgetLegend)b).Refresh());

        /// <summary>
        /// The band chooses only the name text, never the box colour.
        /// </summary>
        public static readonly BindableProperty LegendCaseProperty =
            BindableProperty.Create(nameof(LegendCase), typeof(LegendCases), typeof(HaccpWidgetLegend), LegendCases.COMPLIANT,
                propertyChanged: (b, o, n) => ((HaccpWidgetLegend)b).Refresh());

        private readonly BoxView _box;
        private readonly Label _nameLabel;
        private readonly Label _valueLabel;

        public HaccpWidgetLegend()
        {
            _box = new BoxView { WidthRequest = 12, HeightRequest = 12, VerticalOptions = LayoutOptions.Center };
            _nameLabel = new Label { FontSize = 12, VerticalOptions = LayoutOptions.Center };
            _valueLabel = new Label { FontSize = 12, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.EndAndExpand };
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { _box, _nameLabel, _valueLabel }
            };
            // Change callbacks do not run for default values, so without this call the row would
            // start with no colour and no text until some property changed.
            Refresh();
        }

        public string Minutes
        {
            get => (string)GetValue(MinutesProperty);
            set => SetValue(MinutesProperty, value);
        }

        public string Percentage
        {
            get => (string)GetValue(PercentageProperty);
            set => SetValue(PercentageProperty, value);
        }

        public Color BoxColor
        {
            get => (Color)GetValue(BoxColorProperty);
            set => SetValue(BoxColorProperty, value);
        }

        public LegendCases LegendCase
        {
            get => (LegendCases)GetValue(LegendCaseProperty);
            set => SetValue(LegendCaseProperty, value);
        }

        private void Refresh()
        {
            _box.Color = BoxColor;
            _nameLabel.Text = TranslationHelper.Translate(LegendKey(LegendCase));
            // Example: Minutes "90" and Percentage "6.25" give "90 <translated min> (6.25%)"; with
            // the empty defaults the text is " <translated min> (%)".
            _valueLabel.Text = $"{Minutes} {TranslationHelper.Translate("generic_min")} ({Percentage}%)";
        }

        /// <summary>
        /// COMPLIANT has no case of its own and falls to the default key, as would any value
        /// outside the enum.
        /// </summary>
        private static string LegendKey(LegendCases legendCase)
        {
            switch (legendCase)
            {
                case LegendCases.BELOW:
                    return "haccp_legend_below_range";
                case LegendCases.ABOVE:
                    return "haccp_legend_above_range";
                case LegendCases.NA:
                    return "haccp_legend_missing_value";
                case LegendCases.DEFROST:
                    return "haccp_legend_defrost_active";
                default:
                    return "haccp_legend_temperature_ok";
            }
        }
    }
}

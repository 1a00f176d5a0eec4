// Stand-in for the Syncfusion.Xamarin.SfChart package (not served here): the label styles and the
// color model of the chart's parts. They hold their settings; nothing is drawn.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum ChartAnnotationAlignment { Start, Center, End }

    public enum DataMarkerLabelPosition { Auto, Inner, Center, Outer }

    public enum ChartColorPalette { Metro, Custom, Natural, Pineapple, TomatoSpectrum, None }

    /// <summary>Text look of a chart label.</summary>
    public class ChartLabelStyle : BindableObject
    {
        public static readonly BindableProperty TextColorProperty = Bp.Create<ChartLabelStyle, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty BackgroundColorProperty = Bp.Create<ChartLabelStyle, Color>(nameof(BackgroundColor), Color.Transparent);
        public static readonly BindableProperty FontProperty = Bp.Create<ChartLabelStyle, Font>(nameof(Font), default(Font));
        public static readonly BindableProperty FontSizeProperty = Bp.Create<ChartLabelStyle, double>(nameof(FontSize), 12d);
        public static readonly BindableProperty FontAttributesProperty = Bp.Create<ChartLabelStyle, FontAttributes>(nameof(FontAttributes), FontAttributes.None);
        public static readonly BindableProperty MarginProperty = Bp.Create<ChartLabelStyle, Thickness>(nameof(Margin), default(Thickness));
        public static readonly BindableProperty LabelFormatProperty = Bp.Create<ChartLabelStyle, string>(nameof(LabelFormat), null);

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Font Font { get => (Font)GetValue(FontProperty); set => SetValue(FontProperty, value); }

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }

        /// <summary>.NET format of the label's value, e.g. "HH:mm" or "dd".</summary>
        public string LabelFormat { get => (string)GetValue(LabelFormatProperty); set => SetValue(LabelFormatProperty, value); }
    }

    public class ChartAxisLabelStyle : ChartLabelStyle { }

    public class ChartTrackballAxisLabelStyle : ChartLabelStyle { }

    public class ChartStripLineLabelStyle : ChartLabelStyle { }

    /// <summary>An axis title: the text and its look.</summary>
    public class ChartAxisTitle : ChartLabelStyle
    {
        public static readonly BindableProperty TextProperty = Bp.Create<ChartAxisTitle, string>(nameof(Text), string.Empty);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    public class ChartAnnotationLabelStyle : ChartLabelStyle
    {
        public static readonly BindableProperty HorizontalTextAlignmentProperty = Bp.Create<ChartAnnotationLabelStyle, ChartAnnotationAlignment>(nameof(HorizontalTextAlignment), ChartAnnotationAlignment.Center);
        public static readonly BindableProperty VerticalTextAlignmentProperty = Bp.Create<ChartAnnotationLabelStyle, ChartAnnotationAlignment>(nameof(VerticalTextAlignment), ChartAnnotationAlignment.Center);

        public ChartAnnotationAlignment HorizontalTextAlignment { get => (ChartAnnotationAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public ChartAnnotationAlignment VerticalTextAlignment { get => (ChartAnnotationAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
    }

    public class DataMarkerLabelStyle : ChartLabelStyle
    {
        public static readonly BindableProperty LabelPositionProperty = Bp.Create<DataMarkerLabelStyle, DataMarkerLabelPosition>(nameof(LabelPosition), DataMarkerLabelPosition.Auto);
        public static readonly BindableProperty OffsetYProperty = Bp.Create<DataMarkerLabelStyle, double>(nameof(OffsetY), 0d);

        public DataMarkerLabelPosition LabelPosition { get => (DataMarkerLabelPosition)GetValue(LabelPositionProperty); set => SetValue(LabelPositionProperty, value); }
        public double OffsetY { get => (double)GetValue(OffsetYProperty); set => SetValue(OffsetYProperty, value); }
    }

    /// <summary>Stroke of the trackball line.</summary>
    public class ChartLineStyle : BindableObject
    {
        public static readonly BindableProperty StrokeColorProperty = Bp.Create<ChartLineStyle, Color>(nameof(StrokeColor), Color.Default);
        public static readonly BindableProperty StrokeWidthProperty = Bp.Create<ChartLineStyle, double>(nameof(StrokeWidth), 1d);

        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public double StrokeWidth { get => (double)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
    }

    /// <summary>The colors the series take in turn.</summary>
    public class ChartColorCollection : List<Color> { }

    public class ChartColorModel : BindableObject
    {
        public static readonly BindableProperty PaletteProperty = Bp.Create<ChartColorModel, ChartColorPalette>(nameof(Palette), ChartColorPalette.Metro);
        public static readonly BindableProperty CustomBrushesProperty = Bp.Create<ChartColorModel, ChartColorCollection>(nameof(CustomBrushes), null);

        public ChartColorPalette Palette { get => (ChartColorPalette)GetValue(PaletteProperty); set => SetValue(PaletteProperty, value); }

        /// <summary>The colors used when Palette is Custom.</summary>
        public ChartColorCollection CustomBrushes { get => (ChartColorCollection)GetValue(CustomBrushesProperty); set => SetValue(CustomBrushesProperty, value); }
    }
}

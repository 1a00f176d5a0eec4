// Stand-in for the Syncfusion.Xamarin.SfChart package (not served here): the chart series. A series
// keeps its data (ItemsSource, read through XBindingPath and YBindingPath) and its look; nothing is
// drawn.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum DataMarkerPosition { Inner, Center, Outer }

    /// <summary>Markers and labels at the series' points.</summary>
    public class ChartDataMarker : BindableObject, IChartNode
    {
        public static readonly BindableProperty ShowLabelProperty = Bp.Create<ChartDataMarker, bool>(nameof(ShowLabel), true);
        public static readonly BindableProperty LabelTemplateProperty = Bp.Create<ChartDataMarker, DataTemplate>(nameof(LabelTemplate), null);
        public static readonly BindableProperty LabelStyleProperty = Bp.Create<ChartDataMarker, DataMarkerLabelStyle>(nameof(LabelStyle), null, propertyChanged: ChartTree.InheritOnChange);

        public bool ShowLabel { get => (bool)GetValue(ShowLabelProperty); set => SetValue(ShowLabelProperty, value); }

        /// <summary>Template of a point's label; its binding context is the point's item.</summary>
        public DataTemplate LabelTemplate { get => (DataTemplate)GetValue(LabelTemplateProperty); set => SetValue(LabelTemplateProperty, value); }

        public DataMarkerLabelStyle LabelStyle { get => (DataMarkerLabelStyle)GetValue(LabelStyleProperty); set => SetValue(LabelStyleProperty, value); }

        IEnumerable<BindableObject> IChartNode.Children { get { yield return LabelStyle; } }
    }

    public abstract class ChartSeries : BindableObject, IChartNode
    {
        public static readonly BindableProperty ItemsSourceProperty = Bp.Create<ChartSeries, object>(nameof(ItemsSource), null);
        public static readonly BindableProperty XBindingPathProperty = Bp.Create<ChartSeries, string>(nameof(XBindingPath), null);
        public static readonly BindableProperty ColorProperty = Bp.Create<ChartSeries, Color>(nameof(Color), Color.Default);
        public static readonly BindableProperty StrokeWidthProperty = Bp.Create<ChartSeries, double>(nameof(StrokeWidth), 2d);
        public static readonly BindableProperty DataMarkerProperty = Bp.Create<ChartSeries, ChartDataMarker>(nameof(DataMarker), null, propertyChanged: ChartTree.InheritOnChange);
        public static readonly BindableProperty DataMarkerPositionProperty = Bp.Create<ChartSeries, DataMarkerPosition>(nameof(DataMarkerPosition), DataMarkerPosition.Center);
        public static readonly BindableProperty TrackballLabelTemplateProperty = Bp.Create<ChartSeries, DataTemplate>(nameof(TrackballLabelTemplate), null);

        /// <summary>The data: a collection of items, one point each.</summary>
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        /// <summary>Property of an item that gives its x value.</summary>
        public string XBindingPath { get => (string)GetValue(XBindingPathProperty); set => SetValue(XBindingPathProperty, value); }

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public double StrokeWidth { get => (double)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public ChartDataMarker DataMarker { get => (ChartDataMarker)GetValue(DataMarkerProperty); set => SetValue(DataMarkerProperty, value); }
        public DataMarkerPosition DataMarkerPosition { get => (DataMarkerPosition)GetValue(DataMarkerPositionProperty); set => SetValue(DataMarkerPositionProperty, value); }

        /// <summary>Template of the trackball's label; its binding context is the point's item.</summary>
        public DataTemplate TrackballLabelTemplate { get => (DataTemplate)GetValue(TrackballLabelTemplateProperty); set => SetValue(TrackballLabelTemplateProperty, value); }

        IEnumerable<BindableObject> IChartNode.Children { get { yield return DataMarker; } }
    }

    public abstract class CartesianSeries : ChartSeries { }

    /// <summary>A series of (x, y) points.</summary>
    public abstract class XyDataSeries : CartesianSeries
    {
        public static readonly BindableProperty YBindingPathProperty = Bp.Create<XyDataSeries, string>(nameof(YBindingPath), null);

        /// <summary>Property of an item that gives its y value.</summary>
        public string YBindingPath { get => (string)GetValue(YBindingPathProperty); set => SetValue(YBindingPathProperty, value); }
    }

    public class LineSeries : XyDataSeries { }

    public class SplineSeries : XyDataSeries { }

    /// <summary>Columns stacked on the columns of the series before it.</summary>
    public class StackingColumnSeries : XyDataSeries { }
}

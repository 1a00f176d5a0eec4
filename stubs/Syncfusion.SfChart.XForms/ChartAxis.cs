// Stand-in for the Syncfusion.Xamarin.SfChart package (not served here): the chart's axes and their
// strip lines. An axis keeps its range settings and its zoom state (ZoomFactor, ZoomPosition), which a
// zoom-and-pan behavior resets; it draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum NumericalPadding { Auto, None, Round, Additional, Normal }

    public enum DateTimeIntervalType { Auto, Milliseconds, Seconds, Minutes, Hours, Days, Months, Years }

    public enum DateTimeDeltaType { Auto, Milliseconds, Seconds, Minutes, Hours, Days, Months, Years }

    public class ChartAxisLabelEventArgs : EventArgs
    {
        /// <summary>The label's text; a handler may change it.</summary>
        public string LabelContent { get; set; }
    }

    public abstract class ChartAxis : BindableObject, IChartNode
    {
        public static readonly BindableProperty MaximumLabelsProperty = Bp.Create<ChartAxis, int>(nameof(MaximumLabels), 3);
        public static readonly BindableProperty OpposedPositionProperty = Bp.Create<ChartAxis, bool>(nameof(OpposedPosition), false);
        public static readonly BindableProperty ShowTrackballInfoProperty = Bp.Create<ChartAxis, bool>(nameof(ShowTrackballInfo), false);
        public static readonly BindableProperty ZoomFactorProperty = Bp.Create<ChartAxis, double>(nameof(ZoomFactor), 1d);
        public static readonly BindableProperty ZoomPositionProperty = Bp.Create<ChartAxis, double>(nameof(ZoomPosition), 0d);
        public static readonly BindableProperty TitleProperty = Bp.Create<ChartAxis, ChartAxisTitle>(nameof(Title), null, propertyChanged: ChartTree.InheritOnChange);
        public static readonly BindableProperty LabelStyleProperty = Bp.Create<ChartAxis, ChartAxisLabelStyle>(nameof(LabelStyle), null, propertyChanged: ChartTree.InheritOnChange);
        public static readonly BindableProperty TrackballLabelStyleProperty = Bp.Create<ChartAxis, ChartTrackballAxisLabelStyle>(nameof(TrackballLabelStyle), null, propertyChanged: ChartTree.InheritOnChange);

        public int MaximumLabels { get => (int)GetValue(MaximumLabelsProperty); set => SetValue(MaximumLabelsProperty, value); }
        public bool OpposedPosition { get => (bool)GetValue(OpposedPositionProperty); set => SetValue(OpposedPositionProperty, value); }
        public bool ShowTrackballInfo { get => (bool)GetValue(ShowTrackballInfoProperty); set => SetValue(ShowTrackballInfoProperty, value); }

        /// <summary>Part of the range in view: 1 shows it all, 0.5 half of it.</summary>
        public double ZoomFactor { get => (double)GetValue(ZoomFactorProperty); set => SetValue(ZoomFactorProperty, value); }

        /// <summary>Start of the part in view, from 0 (not zoomed or panned) to 1.</summary>
        public double ZoomPosition { get => (double)GetValue(ZoomPositionProperty); set => SetValue(ZoomPositionProperty, value); }

        public ChartAxisTitle Title { get => (ChartAxisTitle)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ChartAxisLabelStyle LabelStyle { get => (ChartAxisLabelStyle)GetValue(LabelStyleProperty); set => SetValue(LabelStyleProperty, value); }
        public ChartTrackballAxisLabelStyle TrackballLabelStyle { get => (ChartTrackballAxisLabelStyle)GetValue(TrackballLabelStyleProperty); set => SetValue(TrackballLabelStyleProperty, value); }

#pragma warning disable CS0067 // raised as labels are drawn, which never happens here
        /// <summary>Raised for each label as the axis is drawn.</summary>
        public event EventHandler<ChartAxisLabelEventArgs> LabelCreated;
#pragma warning restore CS0067

        IEnumerable<BindableObject> IChartNode.Children => NodeChildren();

        internal virtual IEnumerable<BindableObject> NodeChildren()
        {
            yield return Title;
            yield return LabelStyle;
            yield return TrackballLabelStyle;
        }
    }

    /// <summary>An axis of text categories.</summary>
    public class CategoryAxis : ChartAxis { }

    /// <summary>Base of the axes over a numeric or date range.</summary>
    public abstract class RangeAxisBase : ChartAxis { }

    public class NumericalAxis : RangeAxisBase
    {
        public static readonly BindableProperty MinimumProperty = Bp.Create<NumericalAxis, double?>(nameof(Minimum), null);
        public static readonly BindableProperty MaximumProperty = Bp.Create<NumericalAxis, double?>(nameof(Maximum), null);
        public static readonly BindableProperty IntervalProperty = Bp.Create<NumericalAxis, double?>(nameof(Interval), null);
        public static readonly BindableProperty RangePaddingProperty = Bp.Create<NumericalAxis, NumericalPadding>(nameof(RangePadding), NumericalPadding.Auto);

        public NumericalAxis()
        {
            StripLines = new NumericalStripLineCollection();
            ChartTree.Track(this, StripLines);
        }

        /// <summary>Start of the range; null lets the data decide.</summary>
        public double? Minimum { get => (double?)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        /// <summary>End of the range; null lets the data decide.</summary>
        public double? Maximum { get => (double?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public double? Interval { get => (double?)GetValue(IntervalProperty); set => SetValue(IntervalProperty, value); }
        public NumericalPadding RangePadding { get => (NumericalPadding)GetValue(RangePaddingProperty); set => SetValue(RangePaddingProperty, value); }

        /// <summary>Bands drawn across the plot at given values.</summary>
        public NumericalStripLineCollection StripLines { get; }

        internal override IEnumerable<BindableObject> NodeChildren()
        {
            foreach (var child in base.NodeChildren())
                yield return child;
            foreach (var stripLine in StripLines)
                yield return stripLine;
        }
    }

    public class DateTimeAxis : RangeAxisBase
    {
        public static readonly BindableProperty MinimumProperty = Bp.Create<DateTimeAxis, DateTime?>(nameof(Minimum), null);
        public static readonly BindableProperty MaximumProperty = Bp.Create<DateTimeAxis, DateTime?>(nameof(Maximum), null);
        public static readonly BindableProperty IntervalProperty = Bp.Create<DateTimeAxis, double>(nameof(Interval), double.NaN);
        public static readonly BindableProperty IntervalTypeProperty = Bp.Create<DateTimeAxis, DateTimeIntervalType>(nameof(IntervalType), DateTimeIntervalType.Auto);
        public static readonly BindableProperty AutoScrollingDeltaTypeProperty = Bp.Create<DateTimeAxis, DateTimeDeltaType>(nameof(AutoScrollingDeltaType), DateTimeDeltaType.Auto);

        /// <summary>Start of the range; null lets the data decide.</summary>
        public DateTime? Minimum { get => (DateTime?)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        /// <summary>End of the range; null lets the data decide.</summary>
        public DateTime? Maximum { get => (DateTime?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        /// <summary>Distance between labels, counted in IntervalType units; NaN lets the axis decide.</summary>
        public double Interval { get => (double)GetValue(IntervalProperty); set => SetValue(IntervalProperty, value); }

        public DateTimeIntervalType IntervalType { get => (DateTimeIntervalType)GetValue(IntervalTypeProperty); set => SetValue(IntervalTypeProperty, value); }
        public DateTimeDeltaType AutoScrollingDeltaType { get => (DateTimeDeltaType)GetValue(AutoScrollingDeltaTypeProperty); set => SetValue(AutoScrollingDeltaTypeProperty, value); }
    }

    public class NumericalStripLineCollection : ObservableCollection<NumericalStripLine> { }

    /// <summary>A band across the plot area, with a label.</summary>
    public abstract class ChartStripLine : BindableObject, IChartNode
    {
        public static readonly BindableProperty IsVisibleProperty = Bp.Create<ChartStripLine, bool>(nameof(IsVisible), true);
        public static readonly BindableProperty TextProperty = Bp.Create<ChartStripLine, string>(nameof(Text), string.Empty);
        public static readonly BindableProperty FillColorProperty = Bp.Create<ChartStripLine, Color>(nameof(FillColor), Color.Default);
        public static readonly BindableProperty LabelStyleProperty = Bp.Create<ChartStripLine, ChartStripLineLabelStyle>(nameof(LabelStyle), null, propertyChanged: ChartTree.InheritOnChange);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color FillColor { get => (Color)GetValue(FillColorProperty); set => SetValue(FillColorProperty, value); }
        public ChartStripLineLabelStyle LabelStyle { get => (ChartStripLineLabelStyle)GetValue(LabelStyleProperty); set => SetValue(LabelStyleProperty, value); }

        IEnumerable<BindableObject> IChartNode.Children { get { yield return LabelStyle; } }
    }

    /// <summary>A band from Start, Width wide, on a numerical axis.</summary>
    public class NumericalStripLine : ChartStripLine
    {
        public static readonly BindableProperty StartProperty = Bp.Create<NumericalStripLine, double>(nameof(Start), 0d);
        public static readonly BindableProperty WidthProperty = Bp.Create<NumericalStripLine, double>(nameof(Width), 0d);

        public double Start { get => (double)GetValue(StartProperty); set => SetValue(StartProperty, value); }
        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }
}

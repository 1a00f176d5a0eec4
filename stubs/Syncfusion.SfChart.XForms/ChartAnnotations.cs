// Stand-in for the Syncfusion.Xamarin.SfChart package (not served here): the chart annotations, lines,
// shapes and views placed at chart coordinates. They hold their position and look; nothing is drawn.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartAnnotation : Element, IChartNode
    {
        public static readonly BindableProperty IsVisibleProperty = Bp.Create<ChartAnnotation, bool>(nameof(IsVisible), true);
        public static readonly BindableProperty Y1Property = Bp.Create<ChartAnnotation, double>(nameof(Y1), 0d);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }

        /// <summary>y position.</summary>
        public double Y1 { get => (double)GetValue(Y1Property); set => SetValue(Y1Property, value); }

        public static readonly BindableProperty X1Property = Bp.Create<ChartAnnotation, object>(nameof(X1), null);
        public static readonly BindableProperty X2Property = Bp.Create<ChartAnnotation, object>(nameof(X2), null);
        public static readonly BindableProperty Y2Property = Bp.Create<ChartAnnotation, double>(nameof(Y2), 0d);

        /// <summary>x position (a value of the x axis: a number or a date).</summary>
        public object X1 { get => GetValue(X1Property); set => SetValue(X1Property, value); }

        /// <summary>second x position, for shapes that span an area.</summary>
        public object X2 { get => GetValue(X2Property); set => SetValue(X2Property, value); }

        /// <summary>second y position, for shapes that span an area.</summary>
        public double Y2 { get => (double)GetValue(Y2Property); set => SetValue(Y2Property, value); }

        IEnumerable<BindableObject> IChartNode.Children => NodeChildren();

        internal virtual IEnumerable<BindableObject> NodeChildren()
        {
            yield break;
        }
    }

    /// <summary>A shape over an area of the plot, with a text.</summary>
    public abstract class ShapeAnnotation : ChartAnnotation
    {
        public static readonly BindableProperty TextProperty = Bp.Create<ShapeAnnotation, string>(nameof(Text), string.Empty);
        public static readonly BindableProperty FillColorProperty = Bp.Create<ShapeAnnotation, Color>(nameof(FillColor), Color.Default);
        public static readonly BindableProperty StrokeColorProperty = Bp.Create<ShapeAnnotation, Color>(nameof(StrokeColor), Color.Default);
        public static readonly BindableProperty LabelStyleProperty = Bp.Create<ShapeAnnotation, ChartAnnotationLabelStyle>(nameof(LabelStyle), null, propertyChanged: ChartTree.InheritOnChange);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color FillColor { get => (Color)GetValue(FillColorProperty); set => SetValue(FillColorProperty, value); }
        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public ChartAnnotationLabelStyle LabelStyle { get => (ChartAnnotationLabelStyle)GetValue(LabelStyleProperty); set => SetValue(LabelStyleProperty, value); }

        internal override IEnumerable<BindableObject> NodeChildren()
        {
            yield return LabelStyle;
        }
    }

    public class RectangleAnnotation : ShapeAnnotation { }

    public abstract class LineAnnotation : ShapeAnnotation { }

    /// <summary>A line across the plot at Y1.</summary>
    public class HorizontalLineAnnotation : LineAnnotation
    {
        public static readonly BindableProperty ShowAxisLabelProperty = Bp.Create<HorizontalLineAnnotation, bool>(nameof(ShowAxisLabel), false);
        public static readonly BindableProperty AxisLabelStyleProperty = Bp.Create<HorizontalLineAnnotation, ChartLabelStyle>(nameof(AxisLabelStyle), null, propertyChanged: ChartTree.InheritOnChange);

        public bool ShowAxisLabel { get => (bool)GetValue(ShowAxisLabelProperty); set => SetValue(ShowAxisLabelProperty, value); }
        public ChartLabelStyle AxisLabelStyle { get => (ChartLabelStyle)GetValue(AxisLabelStyleProperty); set => SetValue(AxisLabelStyleProperty, value); }

        internal override IEnumerable<BindableObject> NodeChildren()
        {
            foreach (var child in base.NodeChildren())
                yield return child;
            yield return AxisLabelStyle;
        }
    }

    /// <summary>A line across the plot at X1.</summary>
    public class VerticalLineAnnotation : LineAnnotation { }

    /// <summary>A view placed over the plot.</summary>
    public class ViewAnnotation : ChartAnnotation
    {
        public static readonly BindableProperty ViewProperty = Bp.Create<ViewAnnotation, View>(nameof(View), null, propertyChanged: ChartTree.InheritOnChange);
        public static readonly BindableProperty VerticalAlignmentProperty = Bp.Create<ViewAnnotation, ChartAnnotationAlignment>(nameof(VerticalAlignment), ChartAnnotationAlignment.Center);

        /// <summary>The view shown; it takes this annotation's binding context.</summary>
        public View View { get => (View)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }

        public ChartAnnotationAlignment VerticalAlignment { get => (ChartAnnotationAlignment)GetValue(VerticalAlignmentProperty); set => SetValue(VerticalAlignmentProperty, value); }

        internal override IEnumerable<BindableObject> NodeChildren()
        {
            yield return View;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (View != null)
                SetInheritedBindingContext(View, BindingContext);
        }
    }
}

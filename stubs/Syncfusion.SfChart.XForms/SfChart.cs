// Stand-in for the Syncfusion.Xamarin.SfChart package (not served here): SfChart, the chart view. It
// holds its axes, series, behaviors, color model and annotations and passes its binding context down
// to them, so their bindings resolve as in the real chart; it draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    /// <summary>A chart element whose own children (styles, strip lines...) take its binding context.</summary>
    internal interface IChartNode
    {
        IEnumerable<BindableObject> Children { get; }
    }

    internal static class Bp
    {
        /// <summary>A bindable property of type T on TOwner.</summary>
        public static BindableProperty Create<TOwner, T>(string name, T defaultValue,
            BindableProperty.BindingPropertyChangedDelegate propertyChanged = null)
            => BindableProperty.Create(name, typeof(T), typeof(TOwner), defaultValue, propertyChanged: propertyChanged);
    }

    internal static class ChartTree
    {
        /// <summary>Gives child (and its own children, down the tree) parent's binding context,
        /// unless child has a binding context of its own.</summary>
        public static void Inherit(BindableObject parent, BindableObject child)
        {
            if (child == null)
                return;
            BindableObject.SetInheritedBindingContext(child, parent.BindingContext);
            if (child is IChartNode node)
            {
                foreach (var grandChild in node.Children)
                    Inherit(child, grandChild);
            }
        }

        /// <summary>A property-changed callback that passes the owner's context to the new value.</summary>
        public static BindableProperty.BindingPropertyChangedDelegate InheritOnChange =>
            (owner, oldValue, newValue) => Inherit(owner, newValue as BindableObject);

        /// <summary>Passes the owner's context to each item added to the collection.</summary>
        public static void Track<T>(BindableObject owner, ObservableCollection<T> collection) where T : BindableObject
        {
            foreach (var item in collection)
                Inherit(owner, item);
            collection.CollectionChanged += (sender, e) =>
            {
                if (e.NewItems == null)
                    return;
                foreach (BindableObject item in e.NewItems)
                    Inherit(owner, item);
            };
        }
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries> { }

    public class ChartBehaviorCollection : ObservableCollection<ChartBehavior> { }

    public class ChartAnnotationCollection : ObservableCollection<ChartAnnotation> { }

    public class ChartAnnotationClickedEventArgs : EventArgs
    {
        public ChartAnnotationClickedEventArgs(ChartAnnotation annotation)
        {
            Annotation = annotation;
        }

        /// <summary>The annotation tapped.</summary>
        public ChartAnnotation Annotation { get; }
    }

    public class SfChart : View, IChartNode
    {
        public static readonly BindableProperty PrimaryAxisProperty = Bp.Create<SfChart, ChartAxis>(nameof(PrimaryAxis), null, propertyChanged: ChartTree.InheritOnChange);
        public static readonly BindableProperty SecondaryAxisProperty = Bp.Create<SfChart, RangeAxisBase>(nameof(SecondaryAxis), null, propertyChanged: ChartTree.InheritOnChange);
        public static readonly BindableProperty ColorModelProperty = Bp.Create<SfChart, ChartColorModel>(nameof(ColorModel), null, propertyChanged: ChartTree.InheritOnChange);

        public SfChart()
        {
            Series = new ChartSeriesCollection();
            ChartBehaviors = new ChartBehaviorCollection();
            ChartAnnotations = new ChartAnnotationCollection();
            ChartTree.Track(this, Series);
            ChartTree.Track(this, ChartAnnotations);
            ChartTree.Track(this, ChartBehaviors);
            ChartBehaviors.CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null)
                    foreach (ChartBehavior behavior in e.NewItems)
                        behavior.Chart = this;
                if (e.OldItems != null)
                    foreach (ChartBehavior behavior in e.OldItems)
                        behavior.Chart = null;
            };
        }

        /// <summary>The horizontal (x) axis.</summary>
        public ChartAxis PrimaryAxis { get => (ChartAxis)GetValue(PrimaryAxisProperty); set => SetValue(PrimaryAxisProperty, value); }

        /// <summary>The vertical (y) axis.</summary>
        public RangeAxisBase SecondaryAxis { get => (RangeAxisBase)GetValue(SecondaryAxisProperty); set => SetValue(SecondaryAxisProperty, value); }

        public ChartColorModel ColorModel { get => (ChartColorModel)GetValue(ColorModelProperty); set => SetValue(ColorModelProperty, value); }

        /// <summary>The series drawn, each with its own ItemsSource.</summary>
        public ChartSeriesCollection Series { get; }

        /// <summary>Touch behaviors (trackball, zoom and pan, custom ones); each knows this chart.</summary>
        public ChartBehaviorCollection ChartBehaviors { get; }

        /// <summary>Lines, shapes and views placed over the chart.</summary>
        public ChartAnnotationCollection ChartAnnotations { get; }

#pragma warning disable CS0067 // raised by a tap on an annotation, which no one makes off a phone
        /// <summary>Raised when an annotation is tapped.</summary>
        public event EventHandler<ChartAnnotationClickedEventArgs> AnnotationClicked;
#pragma warning restore CS0067

        IEnumerable<BindableObject> IChartNode.Children
        {
            get
            {
                yield return PrimaryAxis;
                yield return SecondaryAxis;
                yield return ColorModel;
                foreach (var series in Series)
                    yield return series;
                foreach (var behavior in ChartBehaviors)
                    yield return behavior;
                foreach (var annotation in ChartAnnotations)
                    yield return annotation;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var child in ((IChartNode)this).Children)
                ChartTree.Inherit(this, child);
        }
    }
}

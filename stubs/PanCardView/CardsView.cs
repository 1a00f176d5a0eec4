// Stand-in for CardsView / PanCardView (not served here). A CardsView keeps its selection real:
// SelectedIndex and SelectedItem follow each other and the items (also when an observable
// ItemsSource changes), and the selected card is built from ItemTemplate with the item as its
// BindingContext (CurrentView, first child), so what the card holds can be found and tapped.
// Nothing is drawn or animated; controls such as IndicatorsControl are the other children.
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace PanCardView
{
    public class CardsView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IList), typeof(CardsView), null,
            propertyChanged: (b, o, n) => ((CardsView)b).OnItemsSourceChanged(o as IList, n as IList));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(CardsView), null,
            propertyChanged: (b, o, n) => ((CardsView)b).Refresh(true));

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(CardsView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CardsView)b).Refresh(false));

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(CardsView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CardsView)b).OnSelectedItemChanged(n));

        /// <summary>
        /// The duration is only stored and no slideshow moves SelectedIndex here, whereas the
        /// library's CardsView advances to the next card by itself when the duration is above zero.
        /// </summary>
        public static readonly BindableProperty SlideShowDurationProperty = BindableProperty.Create(
            nameof(SlideShowDuration), typeof(int), typeof(CardsView), 0);

        private bool _refreshing;

        public CardsView()
        {
        }

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public int SlideShowDuration
        {
            get => (int)GetValue(SlideShowDurationProperty);
            set => SetValue(SlideShowDurationProperty, value);
        }

        /// <summary>The card built for the selected item (null without items or template).</summary>
        public View CurrentView { get; private set; }

        private void OnItemsSourceChanged(IList oldItems, IList newItems)
        {
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnItemsChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnItemsChanged;
            Refresh(true);
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh(true);

        private void OnSelectedItemChanged(object item)
        {
            if (_refreshing || ItemsSource == null) return;
            var index = ItemsSource.IndexOf(item);
            if (index >= 0) SelectedIndex = index;
        }

        private void Refresh(bool rebuild)
        {
            if (_refreshing) return;
            _refreshing = true;
            try
            {
                var items = ItemsSource;
                var count = items?.Count ?? 0;
                var index = SelectedIndex;
                if (count > 0 && (index < 0 || index >= count))
                    SelectedIndex = index = index < 0 ? 0 : count - 1;
                var item = count > 0 ? items[index] : null;
                if (!rebuild && ReferenceEquals(item, SelectedItem) && CurrentView != null) return;
                SelectedItem = item;
                ShowCard(item, count > 0);
            }
            finally
            {
                _refreshing = false;
            }
        }

        private void ShowCard(object item, bool hasItem)
        {
            if (CurrentView != null) Children.Remove(CurrentView);
            CurrentView = null;
            var template = ItemTemplate is DataTemplateSelector selector && hasItem
                ? selector.SelectTemplate(item, this)
                : ItemTemplate;
            if (!hasItem || template == null) return;
            if (template.CreateContent() is View view)
            {
                view.BindingContext = item;
                CurrentView = view;
                Children.Insert(0, view);
            }
        }
    }

    public class CarouselView : CardsView
    {
    }

    public class CoverFlowView : CarouselView
    {
        public CoverFlowView()
        {
        }

        public CoverFlowView(Processors.CoverFlowProcessor processor)
        {
            Processor = processor;
        }

        public Processors.CoverFlowProcessor Processor { get; }
    }
}

namespace PanCardView.Processors
{
    /// <summary>
    /// The factors are only kept and nothing here scales or fades a card, while the library's
    /// CoverFlowView uses them on the cards it shows.
    /// </summary>
    public class CoverFlowProcessor
    {
        public double ScaleFactor { get; set; } = 1;
        public double OpacityFactor { get; set; } = 1;
    }
}

namespace PanCardView.Controls
{
    /// <summary>
    /// Builds no indicators and follows no CardsView's selection here; the library's
    /// IndicatorsControl shows one indicator per item and styles the selected one.
    /// </summary>
    public class IndicatorsControl : StackLayout
    {
        public static readonly BindableProperty ToFadeDurationProperty = BindableProperty.Create(
            nameof(ToFadeDuration), typeof(int), typeof(IndicatorsControl), 0);

        public static readonly BindableProperty SelectedIndicatorStyleProperty = BindableProperty.Create(
            nameof(SelectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl), null);

        public static readonly BindableProperty UnselectedIndicatorStyleProperty = BindableProperty.Create(
            nameof(UnselectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl), null);

        public int ToFadeDuration
        {
            get => (int)GetValue(ToFadeDurationProperty);
            set => SetValue(ToFadeDurationProperty, value);
        }

        public Style SelectedIndicatorStyle
        {
            get => (Style)GetValue(SelectedIndicatorStyleProperty);
            set => SetValue(SelectedIndicatorStyleProperty, value);
        }

        public Style UnselectedIndicatorStyle
        {
            get => (Style)GetValue(UnselectedIndicatorStyleProperty);
            set => SetValue(UnselectedIndicatorStyleProperty, value);
        }
    }
}

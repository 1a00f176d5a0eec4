// Stand-in for the Syncfusion.Xamarin.SfTabView package (not served here): SfTabView and its SfTabItems.
// The tab view keeps its items as children (so they share its binding context) and the selected
// index; selecting a tab shows only that tab's item and raises SelectionChanged. Nothing is drawn.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public enum TabHeaderPosition { Top, Bottom }

    public enum TabDisplayMode { Text, Image, ImageWithText, NoHeader }

    public enum SelectionIndicatorPosition { Top, Bottom, Fill }

    public class SelectionChangedEventArgs : EventArgs
    {
        /// <summary>Index of the newly selected tab.</summary>
        public int Index { get; internal set; }
    }

    public class SelectionIndicatorSettings : BindableObject
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(SelectionIndicatorSettings), Color.Default);
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(SelectionIndicatorPosition), typeof(SelectionIndicatorSettings), SelectionIndicatorPosition.Bottom);

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public SelectionIndicatorPosition Position { get => (SelectionIndicatorPosition)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
    }

    /// <summary>One tab: Content is the tab's page, HeaderContent the view in its header.</summary>
    public class SfTabItem : ContentView
    {
        public static readonly BindableProperty SelectionColorProperty =
            BindableProperty.Create(nameof(SelectionColor), typeof(Color), typeof(SfTabItem), Color.Default);
        public static readonly BindableProperty HeaderContentProperty =
            BindableProperty.Create(nameof(HeaderContent), typeof(View), typeof(SfTabItem), null,
                propertyChanged: (b, o, n) => ((SfTabItem)b).OnHeaderContentChanged((View)o, (View)n));

        public Color SelectionColor { get => (Color)GetValue(SelectionColorProperty); set => SetValue(SelectionColorProperty, value); }
        public View HeaderContent { get => (View)GetValue(HeaderContentProperty); set => SetValue(HeaderContentProperty, value); }

        void OnHeaderContentChanged(View oldHeader, View newHeader)
        {
            if (oldHeader != null && oldHeader.Parent == this)
                oldHeader.Parent = null;
            if (newHeader != null)
                newHeader.Parent = this;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (HeaderContent != null)
                SetInheritedBindingContext(HeaderContent, BindingContext);
        }
    }

    public class TabItemCollection : ObservableCollection<SfTabItem> { }

    [ContentProperty(nameof(Items))]
    public class SfTabView : ContentView, IDisposable
    {
        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(TabItemCollection), typeof(SfTabView), null,
                propertyChanged: (b, o, n) => ((SfTabView)b).OnItemsChanged((TabItemCollection)o, (TabItemCollection)n));
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfTabView)b).OnSelectedIndexChanged((int)n));
        public static readonly BindableProperty VisibleHeaderCountProperty =
            BindableProperty.Create(nameof(VisibleHeaderCount), typeof(int), typeof(SfTabView), -1);
        public static readonly BindableProperty TabHeaderPositionProperty =
            BindableProperty.Create(nameof(TabHeaderPosition), typeof(TabHeaderPosition), typeof(SfTabView), TabHeaderPosition.Top);
        public static readonly BindableProperty DisplayModeProperty =
            BindableProperty.Create(nameof(DisplayMode), typeof(TabDisplayMode), typeof(SfTabView), TabDisplayMode.Text);
        public static readonly BindableProperty TabHeightProperty =
            BindableProperty.Create(nameof(TabHeight), typeof(double), typeof(SfTabView), 48d);
        public static readonly BindableProperty SelectionIndicatorSettingsProperty =
            BindableProperty.Create(nameof(SelectionIndicatorSettings), typeof(SelectionIndicatorSettings), typeof(SfTabView), null);

        readonly Grid _host = new Grid();

        public SfTabView()
        {
            Content = _host;
            Items = new TabItemCollection();
        }

        /// <summary>The tabs, in header order.</summary>
        public TabItemCollection Items { get => (TabItemCollection)GetValue(ItemsProperty); set => SetValue(ItemsProperty, value); }

        /// <summary>Index of the shown tab; setting it shows that tab and raises SelectionChanged.</summary>
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        /// <summary>
        /// VisibleHeaderCount, TabHeaderPosition, DisplayMode, TabHeight and
        /// SelectionIndicatorSettings are only stored, and nothing in this stub reads them, whereas
        /// the Syncfusion tab view lays out and draws its header strip from them.
        /// </summary>
        public int VisibleHeaderCount { get => (int)GetValue(VisibleHeaderCountProperty); set => SetValue(VisibleHeaderCountProperty, value); }
        public TabHeaderPosition TabHeaderPosition { get => (TabHeaderPosition)GetValue(TabHeaderPositionProperty); set => SetValue(TabHeaderPositionProperty, value); }
        public TabDisplayMode DisplayMode { get => (TabDisplayMode)GetValue(DisplayModeProperty); set => SetValue(DisplayModeProperty, value); }
        public double TabHeight { get => (double)GetValue(TabHeightProperty); set => SetValue(TabHeightProperty, value); }
        public SelectionIndicatorSettings SelectionIndicatorSettings { get => (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty); set => SetValue(SelectionIndicatorSettingsProperty, value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public void Dispose()
        {
            if (Items != null)
                Items.CollectionChanged -= OnItemsCollectionChanged;
        }

        /// <summary>
        /// Replacing the whole collection moves the change subscription to the new one and rebuilds
        /// the grid's children from it. A null collection leaves the grid empty.
        /// </summary>
        void OnItemsChanged(TabItemCollection oldItems, TabItemCollection newItems)
        {
            if (oldItems != null)
                oldItems.CollectionChanged -= OnItemsCollectionChanged;
            _host.Children.Clear();
            if (newItems != null)
            {
                newItems.CollectionChanged += OnItemsCollectionChanged;
                foreach (var item in newItems)
                    _host.Children.Add(item);
            }
            ShowSelected();
        }

        /// <summary>
        /// Any change to the collection, whatever its kind, rebuilds every child in collection
        /// order, so the grid always mirrors Items exactly.
        /// </summary>
        void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _host.Children.Clear();
            foreach (var item in Items)
                _host.Children.Add(item);
            ShowSelected();
        }

        /// <summary>
        /// The new index is passed on unchecked. A value outside 0..Count-1, such as -1, hides
        /// every item and still raises SelectionChanged with that value.
        /// </summary>
        void OnSelectedIndexChanged(int index)
        {
            ShowSelected();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Index = index });
        }

        /// <summary>
        /// Switching tabs here only toggles IsVisible on the items, and all of them stay children
        /// of the grid. For example, with three items and SelectedIndex 1, only the second item is
        /// visible.
        /// </summary>
        void ShowSelected()
        {
            if (Items == null)
                return;
            for (int i = 0; i < Items.Count; i++)
                Items[i].IsVisible = i == SelectedIndex;
        }
    }
}

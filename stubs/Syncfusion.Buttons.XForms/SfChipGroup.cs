// Stand-in for the Syncfusion.Xamarin.Buttons package (not served here): SfChipGroup, a group of chips
// made from ItemsSource. It keeps the selection (SelectedItem, and SelectedItems for a Filter group)
// and raises SelectionChanged when it changes; it draws nothing, and a test taps a chip by its item.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.Buttons.XForms.SfChip
{
    public class SelectionChangedEventArgs : EventArgs { }
}

namespace Syncfusion.XForms.Buttons
{
    using ChipSelectionChangedEventArgs = Syncfusion.Buttons.XForms.SfChip.SelectionChangedEventArgs;

    public enum SfChipsType { Input, Choice, Filter, Action }

    public class SfChipGroup : ContentView, IDisposable
    {
        public static readonly BindableProperty TypeProperty =
            BindableProperty.Create(nameof(Type), typeof(SfChipsType), typeof(SfChipGroup), SfChipsType.Input);
        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfChipGroup), null);
        public static readonly BindableProperty ChipPaddingProperty =
            BindableProperty.Create(nameof(ChipPadding), typeof(Thickness), typeof(SfChipGroup), default(Thickness));
        public static readonly BindableProperty SelectedChipTextColorProperty =
            BindableProperty.Create(nameof(SelectedChipTextColor), typeof(Color), typeof(SfChipGroup), Color.Default);
        public static readonly BindableProperty SelectedChipBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectedChipBackgroundColor), typeof(Color), typeof(SfChipGroup), Color.Default);
        public static readonly BindableProperty ChipTextSizeProperty =
            BindableProperty.Create(nameof(ChipTextSize), typeof(double), typeof(SfChipGroup), 14d);
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfChipGroup), null);
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfChipGroup), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfChipGroup)b).RaiseSelectionChanged());
        public static readonly BindableProperty SelectedItemsProperty =
            BindableProperty.Create(nameof(SelectedItems), typeof(IList), typeof(SfChipGroup), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfChipGroup)b).OnSelectedItemsChanged((IList)o, (IList)n),
                defaultValueCreator: b => new ObservableCollection<object>());
        public static readonly BindableProperty ChipLayoutProperty =
            BindableProperty.Create(nameof(ChipLayout), typeof(Layout<View>), typeof(SfChipGroup), null,
                propertyChanged: (b, o, n) => ((SfChipGroup)b).Content = (View)n);

        public SfChipGroup()
        {
            // The default collection is created on first read; listen to it from the start.
            OnSelectedItemsChanged(null, SelectedItems);
        }

        public SfChipsType Type { get => (SfChipsType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public Thickness ChipPadding { get => (Thickness)GetValue(ChipPaddingProperty); set => SetValue(ChipPaddingProperty, value); }
        public Color SelectedChipTextColor { get => (Color)GetValue(SelectedChipTextColorProperty); set => SetValue(SelectedChipTextColorProperty, value); }
        public Color SelectedChipBackgroundColor { get => (Color)GetValue(SelectedChipBackgroundColorProperty); set => SetValue(SelectedChipBackgroundColorProperty, value); }
        public double ChipTextSize { get => (double)GetValue(ChipTextSizeProperty); set => SetValue(ChipTextSizeProperty, value); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        /// <summary>The chosen item; setting it raises SelectionChanged after a two-way binding has
        /// passed it on to its source.</summary>
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        /// <summary>The chosen items of a Filter group. Adding an item selects its chip and removing
        /// it deselects it; either raises SelectionChanged.</summary>
        public IList SelectedItems { get => (IList)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }

        /// <summary>The layout the chips are placed in; it is this view's content.</summary>
        public Layout<View> ChipLayout { get => (Layout<View>)GetValue(ChipLayoutProperty); set => SetValue(ChipLayoutProperty, value); }

        public event EventHandler<ChipSelectionChangedEventArgs> SelectionChanged;

        /// <summary>A tap on the chip of item: a Choice group chooses it, a Filter group adds it to
        /// or removes it from SelectedItems.</summary>
        public void TapChip(object item)
        {
            if (Type == SfChipsType.Choice)
                SelectedItem = item;
            else if (Type == SfChipsType.Filter && SelectedItems.Contains(item))
                SelectedItems.Remove(item);
            else if (Type == SfChipsType.Filter)
                SelectedItems.Add(item);
        }

        public void Dispose()
        {
            OnSelectedItemsChanged(SelectedItems, null);
        }

        void OnSelectedItemsChanged(IList oldItems, IList newItems)
        {
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnSelectedItemsCollectionChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnSelectedItemsCollectionChanged;
        }

        void OnSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaiseSelectionChanged();
        }

        void RaiseSelectionChanged()
        {
            SelectionChanged?.Invoke(this, new ChipSelectionChangedEventArgs());
        }
    }
}

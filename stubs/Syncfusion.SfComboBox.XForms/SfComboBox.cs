// Stand-in for the Syncfusion.Xamarin.SfComboBox package (not served here): SfComboBox, a drop-down list
// over DataSource. It keeps the selected item and its index in step and raises SelectionChanged when
// the selection changes; it draws nothing.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SelectionChangedEventArgs : EventArgs
    {
        /// <summary>The newly selected item (null when the selection is cleared).</summary>
        public object Value { get; internal set; }
    }

    public class SfComboBox : View
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null,
                propertyChanged: (b, o, n) => ((SfComboBox)b).SyncIndex());
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedIndexChanged((int)n));

        bool _syncing;

        /// <summary>The items listed.</summary>
        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }

        /// <summary>The chosen item; setting it moves SelectedIndex to it and raises SelectionChanged.</summary>
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        /// <summary>Position of the chosen item in DataSource, -1 for none; setting it selects that item.</summary>
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void OnSelectedItemChanged(object item)
        {
            SyncIndex();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Value = item });
        }

        void OnSelectedIndexChanged(int index)
        {
            if (_syncing)
                return;
            SelectedItem = ItemAt(index);
        }

        void SyncIndex()
        {
            _syncing = true;
            try { SelectedIndex = IndexOf(SelectedItem); }
            finally { _syncing = false; }
        }

        int IndexOf(object item)
        {
            if (item == null || DataSource == null)
                return -1;
            int i = 0;
            foreach (var candidate in DataSource)
            {
                if (Equals(candidate, item))
                    return i;
                i++;
            }
            return -1;
        }

        object ItemAt(int index)
        {
            if (index < 0 || DataSource == null)
                return null;
            int i = 0;
            foreach (var candidate in DataSource)
            {
                if (i++ == index)
                    return candidate;
            }
            return null;
        }
    }
}

// Stand-in for the Syncfusion.Xamarin.SfAutoComplete package (not served here): SfAutoComplete, a text
// entry that suggests items of DataSource. It keeps the typed text and the chosen item (choosing an
// item puts its display text in the box); it draws nothing.
using System.Collections;
using System.Reflection;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
    public enum SuggestionBoxPlacement { Top, Bottom, Auto }

    public enum SuggestionMode { StartsWith, StartsWithCaseSensitive, Contains, ContainsWithCaseSensitive, EndsWith, EndsWithCaseSensitive }

    public class SfAutoComplete : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfAutoComplete), string.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfAutoComplete), null);
        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfAutoComplete), null);
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfAutoComplete), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfAutoComplete)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty SuggestionModeProperty =
            BindableProperty.Create(nameof(SuggestionMode), typeof(SuggestionMode), typeof(SfAutoComplete), SuggestionMode.StartsWith);
        public static readonly BindableProperty SuggestionBoxPlacementProperty =
            BindableProperty.Create(nameof(SuggestionBoxPlacement), typeof(SuggestionBoxPlacement), typeof(SfAutoComplete), SuggestionBoxPlacement.Bottom);

        /// <summary>The text in the box.</summary>
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        /// <summary>The items suggested.</summary>
        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }

        /// <summary>Property of an item whose value is its text; the item's ToString() when unset.</summary>
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }

        /// <summary>The chosen suggestion; choosing one sets Text to its display text.</summary>
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public SuggestionMode SuggestionMode { get => (SuggestionMode)GetValue(SuggestionModeProperty); set => SetValue(SuggestionModeProperty, value); }
        public SuggestionBoxPlacement SuggestionBoxPlacement { get => (SuggestionBoxPlacement)GetValue(SuggestionBoxPlacementProperty); set => SetValue(SuggestionBoxPlacementProperty, value); }

        void OnSelectedItemChanged(object item)
        {
            if (item == null)
                return;
            object display = item;
            if (!string.IsNullOrEmpty(DisplayMemberPath))
            {
                var property = item.GetType().GetRuntimeProperty(DisplayMemberPath);
                if (property != null)
                    display = property.GetValue(item);
                else
                {
                    var field = item.GetType().GetRuntimeField(DisplayMemberPath);
                    if (field != null)
                        display = field.GetValue(item);
                }
            }
            Text = display?.ToString() ?? string.Empty;
        }
    }
}

/*
 * Builds a tab header from an icon, a label and an alarm dot entirely in code, and drives them
 * from bindable properties. Text and IsAlarmVisible are copied straight into the label and the
 * dot. The three properties that decide the icon and the label's look (IconSource,
 * IconSelectedSource and IsSelected) all run UpdateState, which works out the whole look again
 * from their current values. So the order in which a page sets them does not matter.
 */
using Xamarin.Forms;

namespace Telneria.Templates
{
    /// <summary>
    /// The header of one tab: an icon that changes when the tab is selected, its title, and a red
    /// dot that marks an alarm on the tab.
    /// </summary>
    public class DynamicTabHeaderItem : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(DynamicTabHeaderItem), string.Empty,
            propertyChanged: (b, o, n) => ((DynamicTabHeaderItem)b)._label.Text = (string)n);

        public static readonly BindableProperty IconSourceProperty = BindableProperty.Create(
            nameof(IconSource), typeof(ImageSource), typeof(DynamicTabHeaderItem), null,
            propertyChanged: (b, o, n) => ((DynamicTabHeaderItem)b).UpdateState());

        public static readonly BindableProperty IconSelectedSourceProperty = BindableProperty.Create(
            nameof(IconSelectedSource), typeof(ImageSource), typeof(DynamicTabHeaderItem), null,
            propertyChanged: (b, o, n) => ((DynamicTabHeaderItem)b).UpdateState());

        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(
            nameof(IsSelected), typeof(bool), typeof(DynamicTabHeaderItem), false,
            propertyChanged: (b, o, n) => ((DynamicTabHeaderItem)b).UpdateState());

        /// <summary>
        /// Only the dot's visibility changes here. The tab's selected look is left alone, so a tab
        /// can be selected and alarmed at the same time.
        /// </summary>
        public static readonly BindableProperty IsAlarmVisibleProperty = BindableProperty.Create(
            nameof(IsAlarmVisible), typeof(bool), typeof(DynamicTabHeaderItem), false,
            propertyChanged: (b, o, n) => ((DynamicTabHeaderItem)b)._alarm.IsVisible = (bool)n);

        private readonly Image _icon;
        private readonly Label _label;
        private readonly BoxView _alarm;

        public DynamicTabHeaderItem()
        {
            _icon = new Image { HeightRequest = 24, WidthRequest = 24, HorizontalOptions = LayoutOptions.Center };
            _label = new Label { FontSize = 11, HorizontalTextAlignment = TextAlignment.Center };
            // An 8×8 box with a corner radius of 4 draws a circle. End and Start pin it to the
            // top-right corner of the grid cell.
            _alarm = new BoxView
            {
                Color = Color.Red,
                CornerRadius = 4,
                HeightRequest = 8,
                WidthRequest = 8,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false
            };

            // Both children sit in the grid's single default cell, so the dot is drawn over the
            // icon and text instead of taking space beside them.
            var grid = new Grid();
            grid.Children.Add(new StackLayout { Spacing = 2, Children = { _icon, _label } });
            grid.Children.Add(_alarm);
            Content = grid;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource IconSource
        {
            get => (ImageSource)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        public ImageSource IconSelectedSource
        {
            get => (ImageSource)GetValue(IconSelectedSourceProperty);
            set => SetValue(IconSelectedSourceProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// Shows the alarm dot on the header.
        /// </summary>
        public bool IsAlarmVisible
        {
            get => (bool)GetValue(IsAlarmVisibleProperty);
            set => SetValue(IsAlarmVisibleProperty, value);
        }

        /// <summary>
        /// Runs only from the property-changed callbacks. The label's colour and weight are
        /// therefore set the first time one of the three properties changes.
        /// </summary>
        private void UpdateState()
        {
            // A selected tab that has no selected icon falls back to the normal one. For example,
            // with IsSelected true and IconSelectedSource null, IconSource is shown.
            _icon.Source = IsSelected && IconSelectedSource != null ? IconSelectedSource : IconSource;
            _label.TextColor = IsSelected ? Color.FromHex("#D0021B") : Color.Gray;
            _label.FontAttributes = IsSelected ? FontAttributes.Bold : FontAttributes.None;
        }
    }
}

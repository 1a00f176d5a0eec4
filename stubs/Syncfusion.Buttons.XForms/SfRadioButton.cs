// Stand-in for the Syncfusion.Xamarin.Buttons package (not served here): SfRadioButton and SfRadioGroup.
// A button keeps its checked state and raises StateChanged when it changes; checking one button of a
// group unchecks the others. Nothing is drawn.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class StateChangedEventArgs : EventArgs
    {
        public bool? IsChecked { get; internal set; }
    }

    /// <summary>A stack of radio buttons of which at most one is checked.</summary>
    public class SfRadioGroup : StackLayout
    {
        internal void OnButtonChecked(SfRadioButton checkedButton)
        {
            foreach (var child in Children)
            {
                if (child is SfRadioButton button && button != checkedButton && button.IsChecked == true)
                    button.IsChecked = false;
            }
        }
    }

    public class SfRadioButton : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRadioButton), string.Empty);
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfRadioButton), Color.Default);
        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(SfRadioButton), null);
        public static readonly BindableProperty CheckedColorProperty =
            BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(SfRadioButton), Color.Default);
        public static readonly BindableProperty UncheckedColorProperty =
            BindableProperty.Create(nameof(UncheckedColor), typeof(Color), typeof(SfRadioButton), Color.Default);
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfRadioButton), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfRadioButton)b).OnIsCheckedChanged((bool?)n));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public Color CheckedColor { get => (Color)GetValue(CheckedColorProperty); set => SetValue(CheckedColorProperty, value); }
        public Color UncheckedColor { get => (Color)GetValue(UncheckedColorProperty); set => SetValue(UncheckedColorProperty, value); }

        /// <summary>Checked state; a change raises StateChanged, and checking unchecks the other
        /// buttons of the SfRadioGroup this button is in.</summary>
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        void OnIsCheckedChanged(bool? isChecked)
        {
            if (isChecked == true && Parent is SfRadioGroup group)
                group.OnButtonChecked(this);
            StateChanged?.Invoke(this, new StateChangedEventArgs { IsChecked = isChecked });
        }
    }
}

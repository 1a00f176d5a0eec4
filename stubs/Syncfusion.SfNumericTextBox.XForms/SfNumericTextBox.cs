// Stand-in for the Syncfusion.Xamarin.SfNumericTextBox package (not served here): SfNumericTextBox, the
// numeric entry. It keeps its Value (two-way by default) and raises ValueChanged when the value
// changes; it draws nothing.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfNumericTextBox.XForms
{
    /// <summary>How typed text is parsed: to a double or to a decimal Value.</summary>
    public enum Parsers { Double, Decimal }

    public class ValueEventArgs : EventArgs
    {
        public ValueEventArgs(object value)
        {
            Value = value;
        }

        /// <summary>The new value.</summary>
        public object Value { get; }
    }

    public class SfNumericTextBox : View
    {
        public delegate void ValueEventHandler(object sender, ValueEventArgs e);

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericTextBox), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfNumericTextBox)b).ValueChanged?.Invoke(b, new ValueEventArgs(n)));
        public static readonly BindableProperty AllowNullProperty =
            BindableProperty.Create(nameof(AllowNull), typeof(bool), typeof(SfNumericTextBox), false);
        public static readonly BindableProperty ParserModeProperty =
            BindableProperty.Create(nameof(ParserMode), typeof(Parsers), typeof(SfNumericTextBox), Parsers.Decimal);
        public static readonly BindableProperty MaximumNumberDecimalDigitsProperty =
            BindableProperty.Create(nameof(MaximumNumberDecimalDigits), typeof(int), typeof(SfNumericTextBox), 2);
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfNumericTextBox), 14d);
        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(SfNumericTextBox), FontAttributes.None);
        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(SfNumericTextBox), null);
        public static readonly BindableProperty TextAlignmentProperty =
            BindableProperty.Create(nameof(TextAlignment), typeof(TextAlignment), typeof(SfNumericTextBox), TextAlignment.Start);

        /// <summary>The number shown: a double or a decimal as ParserMode says, or null when
        /// AllowNull lets the field be empty. Each change raises ValueChanged.</summary>
        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public bool AllowNull { get => (bool)GetValue(AllowNullProperty); set => SetValue(AllowNullProperty, value); }
        public Parsers ParserMode { get => (Parsers)GetValue(ParserModeProperty); set => SetValue(ParserModeProperty, value); }
        public int MaximumNumberDecimalDigits { get => (int)GetValue(MaximumNumberDecimalDigitsProperty); set => SetValue(MaximumNumberDecimalDigitsProperty, value); }

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public TextAlignment TextAlignment { get => (TextAlignment)GetValue(TextAlignmentProperty); set => SetValue(TextAlignmentProperty, value); }

        public event ValueEventHandler ValueChanged;

#pragma warning disable CS0067 // raised when the user ends editing on the keyboard, which no one does off a phone
        /// <summary>Raised when editing ends (the keyboard's done key).</summary>
        public event EventHandler Completed;
#pragma warning restore CS0067
    }
}

// Stand-in for the Syncfusion.Xamarin.SfPicker package (not served here): SfDatePicker, the date picker
// shown as a dialog. It keeps its settings and date bounds; it draws nothing.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Pickers
{
    public enum PickerMode { Default, Dialog, RelativeDialog }

    /// <summary>Order and separators of the day, month and year columns.</summary>
    public enum DateFormat { dd_MM_yyyy, MM_dd_yyyy, yyyy_MM_dd }

    public class SfDatePicker : View
    {
        public static readonly BindableProperty PickerModeProperty =
            BindableProperty.Create(nameof(PickerMode), typeof(PickerMode), typeof(SfDatePicker), PickerMode.Default);
        public static readonly BindableProperty FormatProperty =
            BindableProperty.Create(nameof(Format), typeof(DateFormat), typeof(SfDatePicker), DateFormat.dd_MM_yyyy);
        /// <summary>
        /// Setting MinimumDate or MaximumDate only stores the value here, and no selected date is
        /// kept or limited by it, whereas the Syncfusion picker keeps its chosen date within these
        /// bounds.
        /// </summary>
        public static readonly BindableProperty MinimumDateProperty =
            BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(SfDatePicker), new DateTime(1900, 1, 1));
        public static readonly BindableProperty MaximumDateProperty =
            BindableProperty.Create(nameof(MaximumDate), typeof(DateTime), typeof(SfDatePicker), new DateTime(2100, 12, 31));
        public static readonly BindableProperty HeaderBackgroundColorProperty =
            BindableProperty.Create(nameof(HeaderBackgroundColor), typeof(Color), typeof(SfDatePicker), Color.Default);
        public static readonly BindableProperty SelectedItemTextColorProperty =
            BindableProperty.Create(nameof(SelectedItemTextColor), typeof(Color), typeof(SfDatePicker), Color.Default);
        public static readonly BindableProperty OKButtonTextColorProperty =
            BindableProperty.Create(nameof(OKButtonTextColor), typeof(Color), typeof(SfDatePicker), Color.Default);
        public static readonly BindableProperty CancelButtonTextColorProperty =
            BindableProperty.Create(nameof(CancelButtonTextColor), typeof(Color), typeof(SfDatePicker), Color.Default);
        public static readonly BindableProperty ShowFooterProperty =
            BindableProperty.Create(nameof(ShowFooter), typeof(bool), typeof(SfDatePicker), false);

        public PickerMode PickerMode { get => (PickerMode)GetValue(PickerModeProperty); set => SetValue(PickerModeProperty, value); }
        public DateFormat Format { get => (DateFormat)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
        public Color HeaderBackgroundColor { get => (Color)GetValue(HeaderBackgroundColorProperty); set => SetValue(HeaderBackgroundColorProperty, value); }
        public Color SelectedItemTextColor { get => (Color)GetValue(SelectedItemTextColorProperty); set => SetValue(SelectedItemTextColorProperty, value); }
        public Color OKButtonTextColor { get => (Color)GetValue(OKButtonTextColorProperty); set => SetValue(OKButtonTextColorProperty, value); }
        public Color CancelButtonTextColor { get => (Color)GetValue(CancelButtonTextColorProperty); set => SetValue(CancelButtonTextColorProperty, value); }
        public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }
    }
}

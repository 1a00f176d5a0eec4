/*
 * Builds a form field from three children stacked vertically: a helper label, an inner Entry and a
 * red error label. The constructor binds each child to this control's own bindable properties, so
 * setting HelperText, Text, Keyboard, MaxLength, IsPassword, ErrorMessage or HasError on the
 * control updates the matching child. Text is two-way at both layers, so typing in the Entry flows
 * back to whatever the page binds to Text. No child is bound to MinLenth; only IsFilled reads it.
 */
using Xamarin.Forms;

namespace Telneria.Helpers
{
    /// <summary>
    /// A form field: a helper text above the entry, and under it the error message while HasError.
    /// The text is cut at MaxLength; MinLenth is the length the field needs to count as filled.
    /// </summary>
    public class InputEntryUserControl : ContentView
    {
        public static readonly BindableProperty HelperTextProperty =
            BindableProperty.Create(nameof(HelperText), typeof(string), typeof(InputEntryUserControl));

        /// <summary>
        /// Text defaults to two-way, so a page that binds to Text receives what the user types
        /// without having to ask for TwoWay itself.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(InputEntryUserControl), null, BindingMode.TwoWay);

        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(InputEntryUserControl), Keyboard.Default);

        /// <summary>
        /// The default of int.MaxValue leaves the Entry effectively unlimited until a page sets a
        /// length.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(InputEntryUserControl), int.MaxValue);

        /// <summary>
        /// A default of 0 means an empty field already counts as filled.
        /// </summary>
        public static readonly BindableProperty MinLenthProperty =
            BindableProperty.Create(nameof(MinLenth), typeof(int), typeof(InputEntryUserControl), 0);

        public static readonly BindableProperty ErrorMessageProperty =
            BindableProperty.Create(nameof(ErrorMessage), typeof(string), typeof(InputEntryUserControl));

        public static readonly BindableProperty HasErrorProperty =
            BindableProperty.Create(nameof(HasError), typeof(bool), typeof(InputEntryUserControl), false);

        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(InputEntryUserControl), false);

        public InputEntryUserControl()
        {
            var helper = new Label { FontSize = 12 };
            // Because source is this, the binding reads the control's own property and ignores
            // BindingContext, which stays free for the page's view model.
            helper.SetBinding(Label.TextProperty, new Binding(nameof(HelperText), source: this));

            Entry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };
            // TwoWay here carries typed text from the Entry into Text. From there it passes
            // through TextProperty's own two-way binding out to the page.
            Entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            Entry.SetBinding(Entry.KeyboardProperty, new Binding(nameof(Keyboard), source: this));
            Entry.SetBinding(Entry.MaxLengthProperty, new Binding(nameof(MaxLength), source: this));
            Entry.SetBinding(Entry.IsPasswordProperty, new Binding(nameof(IsPassword), source: this));

            var error = new Label { FontSize = 12, TextColor = Color.Red };
            error.SetBinding(Label.TextProperty, new Binding(nameof(ErrorMessage), source: this));
            // The error label is hidden until HasError is true. Setting ErrorMessage alone does
            // not show it.
            error.SetBinding(IsVisibleProperty, new Binding(nameof(HasError), source: this));

            Content = new StackLayout { Spacing = 2, Children = { helper, Entry, error } };
        }

        /// <summary>
        /// Exposes the inner Entry for anything the control does not forward as its own property.
        /// </summary>
        public Entry Entry { get; }

        public string HelperText
        {
            get => (string)GetValue(HelperTextProperty);
            set => SetValue(HelperTextProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        public int MinLenth
        {
            get => (int)GetValue(MinLenthProperty);
            set => SetValue(MinLenthProperty, value);
        }

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        /// <summary>True when the text is at least MinLenth characters long.</summary>
        public bool IsFilled => (Text?.Trim().Length ?? 0) >= MinLenth;
    }
}

/*
 * Composes a titled form field in code: a title, an optional icon beside the entry, a description
 * and an error line. Each child view is bound to the control's own bindable properties with the
 * control as the binding source, so a page only sets or binds those properties and the children
 * follow. Text flows both ways between the inner Entry and EntryText. The icon and the description
 * are hidden while their text is null or empty. The error line is shown or hidden by
 * IsErrorVisible alone, whatever ErrorText holds.
 */
using System;
using Xamarin.Forms;

namespace Telneria.Templates
{
    /// <summary>
    /// An entry with its title above, an optional icon, a description and the error under it
    /// while IsErrorVisible.
    /// </summary>
    public class EntryWithError : ContentView
    {
        public static readonly BindableProperty TitleTextProperty =
            BindableProperty.Create(nameof(TitleText), typeof(string), typeof(EntryWithError));

        /// <summary>
        /// Two-way by default, so a page binding without a mode still gets the typed text written
        /// back to its own property.
        /// </summary>
        public static readonly BindableProperty EntryTextProperty =
            BindableProperty.Create(nameof(EntryText), typeof(string), typeof(EntryWithError), null, BindingMode.TwoWay);

        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(EntryWithError));

        public static readonly BindableProperty IsErrorVisibleProperty =
            BindableProperty.Create(nameof(IsErrorVisible), typeof(bool), typeof(EntryWithError), false);

        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(EntryWithError), false);

        public static readonly BindableProperty ImageSourceTextProperty =
            BindableProperty.Create(nameof(ImageSourceText), typeof(string), typeof(EntryWithError));

        public static readonly BindableProperty EntryKeyboardProperty =
            BindableProperty.Create(nameof(EntryKeyboard), typeof(Keyboard), typeof(EntryWithError), Keyboard.Default);

        public static readonly BindableProperty PlaceHolderProperty =
            BindableProperty.Create(nameof(PlaceHolder), typeof(string), typeof(EntryWithError));

        public static readonly BindableProperty EntryDescriptionTextProperty =
            BindableProperty.Create(nameof(EntryDescriptionText), typeof(string), typeof(EntryWithError));

        public EntryWithError()
        {
            // Read once, at construction: the app's resources must already hold a Color under
            // "Accent" when the control is created. A later change to that resource does not reach
            // this label.
            var title = new Label { FontSize = 14, TextColor = (Color)Application.Current.Resources["Accent"] };
            title.SetBinding(Label.TextProperty, new Binding(nameof(TitleText), source: this));

            var icon = new Image { WidthRequest = 24, HeightRequest = 24 };
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(ImageSourceText), source: this));
            // Visibility follows whether ImageSourceText has text, so an empty or null source
            // leaves no 24-pixel gap before the entry.
            icon.SetBinding(IsVisibleProperty, new Binding(nameof(ImageSourceText), source: this,
                converter: new NotEmptyConverter()));

            Entry = new Entry();
            // The inner Entry's text goes to EntryText, and from there to the page's binding. This
            // chain is how typed text leaves the control.
            Entry.SetBinding(Entry.TextProperty, new Binding(nameof(EntryText), BindingMode.TwoWay, source: this));
            Entry.SetBinding(Entry.IsPasswordProperty, new Binding(nameof(IsPassword), source: this));
            Entry.SetBinding(InputView.KeyboardProperty, new Binding(nameof(EntryKeyboard), source: this));
            Entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(PlaceHolder), source: this));
            // The delegate is read when the event fires, not here. It can therefore be set or
            // replaced at any time after construction, and nothing runs while it is null.
            Entry.Unfocused += (sender, args) => OnEntryUnfocusedAction?.Invoke();

            var description = new Label { FontSize = 12 };
            description.SetBinding(Label.TextProperty, new Binding(nameof(EntryDescriptionText), source: this));
            description.SetBinding(IsVisibleProperty, new Binding(nameof(EntryDescriptionText), source: this,
                converter: new NotEmptyConverter()));

            var error = new Label { FontSize = 12, TextColor = (Color)Application.Current.Resources["Accent"] };
            error.SetBinding(Label.TextProperty, new Binding(nameof(ErrorText), source: this));
            // Only IsErrorVisible controls this line. Setting ErrorText alone shows nothing, and a
            // visible error with null text shows an empty line.
            error.SetBinding(IsVisibleProperty, new Binding(nameof(IsErrorVisible), source: this));

            Content = new StackLayout
            {
                Spacing = 2,
                Children =
                {
                    title,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { icon, Entry } },
                    description,
                    error
                }
            };
            // Lets the entry take the rest of the row beside the icon, or the whole row when the
            // icon is hidden.
            Entry.HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        /// <summary>
        /// Exposes the inner view so callers can reach members the wrapper does not forward, such
        /// as focus or its other events.
        /// </summary>
        public Entry Entry { get; }

        /// <summary>Runs when the entry loses the focus, e.g. to check what was typed.</summary>
        public Action OnEntryUnfocusedAction { get; set; }

        public string TitleText
        {
            get => (string)GetValue(TitleTextProperty);
            set => SetValue(TitleTextProperty, value);
        }

        public string EntryText
        {
            get => (string)GetValue(EntryTextProperty);
            set => SetValue(EntryTextProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public bool IsErrorVisible
        {
            get => (bool)GetValue(IsErrorVisibleProperty);
            set => SetValue(IsErrorVisibleProperty, value);
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        public Keyboard EntryKeyboard
        {
            get => (Keyboard)GetValue(EntryKeyboardProperty);
            set => SetValue(EntryKeyboardProperty, value);
        }

        public string PlaceHolder
        {
            get => (string)GetValue(PlaceHolderProperty);
            set => SetValue(PlaceHolderProperty, value);
        }

        public string ImageSourceText
        {
            get => (string)GetValue(ImageSourceTextProperty);
            set => SetValue(ImageSourceTextProperty, value);
        }

        public string EntryDescriptionText
        {
            get => (string)GetValue(EntryDescriptionTextProperty);
            set => SetValue(EntryDescriptionTextProperty, value);
        }

        /// <summary>
        /// Turns a string into true when it has at least one character: "" and null give false, "a"
        /// gives true. Used only by one-way bindings to IsVisible, so ConvertBack is never needed
        /// and throws.
        /// </summary>
        private class NotEmptyConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
                => !string.IsNullOrEmpty(value as string);

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
                => throw new NotSupportedException();
        }
    }
}

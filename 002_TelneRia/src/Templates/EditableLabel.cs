using System;
using Xamarin.Forms;

namespace Telneria.Templates
{
    /// <summary>
    /// A titled value that the user can edit in place: a tap on the value opens an entry, and
    /// completing it raises OnValueChanged with the new text.
    /// </summary>
    public class EditableLabel : ContentView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), typeof(string), typeof(EditableLabel), null,
            propertyChanged: (b, o, n) => ((EditableLabel)b).ShowValue());

        public static readonly BindableProperty TitleTextProperty = BindableProperty.Create(
            nameof(TitleText), typeof(string), typeof(EditableLabel), string.Empty,
            propertyChanged: (b, o, n) => ((EditableLabel)b)._title.Text = (string)n);

        public static readonly BindableProperty EmptyTextFillerProperty = BindableProperty.Create(
            nameof(EmptyTextFiller), typeof(string), typeof(EditableLabel), string.Empty,
            propertyChanged: (b, o, n) => ((EditableLabel)b).ShowValue());

        public static readonly BindableProperty IsEditableProperty = BindableProperty.Create(
            nameof(IsEditable), typeof(bool), typeof(EditableLabel), true);

        private readonly Label _title;
        private readonly Label _value;
        private readonly Entry _entry;

        /// <summary>
        /// Raised when the user confirms an edited text that differs from the shown value.
        /// </summary>
        public event EventHandler<EditableTextEventArgs> OnValueChanged;

        public EditableLabel()
        {
            _title = new Label { FontAttributes = FontAttributes.Bold };
            _value = new Label();
            _entry = new Entry { IsVisible = false };

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => StartEditing();
            _value.GestureRecognizers.Add(tap);

            _entry.Completed += (s, e) => EndEditing(true);
            _entry.Unfocused += (s, e) => EndEditing(true);

            Content = new StackLayout
            {
                Padding = new Thickness(0, 4),
                Children = { _title, _value, _entry }
            };
        }

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string TitleText
        {
            get => (string)GetValue(TitleTextProperty);
            set => SetValue(TitleTextProperty, value);
        }

        /// <summary>
        /// Shown instead of an empty value.
        /// </summary>
        public string EmptyTextFiller
        {
            get => (string)GetValue(EmptyTextFillerProperty);
            set => SetValue(EmptyTextFillerProperty, value);
        }

        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }

        /// <summary>
        /// True while the entry is shown.
        /// </summary>
        public bool IsEditing => _entry.IsVisible;

        /// <summary>
        /// Opens the entry with the current value, as a tap on the value does.
        /// </summary>
        public void StartEditing()
        {
            if (!IsEditable || IsEditing)
            {
                return;
            }

            _entry.Text = Value ?? string.Empty;
            _value.IsVisible = false;
            _entry.IsVisible = true;
            _entry.Focus();
        }

        /// <summary>
        /// Closes the entry; when confirmed and the text changed, the new text becomes the value
        /// and OnValueChanged is raised.
        /// </summary>
        public void EndEditing(bool confirm)
        {
            if (!IsEditing)
            {
                return;
            }

            _entry.IsVisible = false;
            _value.IsVisible = true;

            var newValue = _entry.Text?.Trim() ?? string.Empty;
            if (!confirm || newValue == (Value ?? string.Empty))
            {
                return;
            }

            Value = newValue;
            OnValueChanged?.Invoke(this, new EditableTextEventArgs { NewValue = newValue });
        }

        /// <summary>
        /// Types a new text and confirms it, as a user does.
        /// </summary>
        public void Edit(string text)
        {
            StartEditing();
            _entry.Text = text;
            EndEditing(true);
        }

        private void ShowValue()
        {
            _value.Text = string.IsNullOrEmpty(Value) ? EmptyTextFiller : Value;
        }
    }
}

/*
 * Shows a popup dialog with a title, a message and up to two buttons, whose taps are forwarded to
 * handlers the caller supplies. The constructor stores the texts and handlers, binds the page to
 * itself so the XAML can read these properties, and then recolours the buttons. Each property
 * setter raises a change notification for every property at once.
 */
using System;
using Telneria.Annotations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Templates.ValbeVan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FancyAlertDialog : PopupPage
    {
        private readonly bool _leftButtonRed;

        private readonly EventHandler
            _onLeftTapped,
            _onRightTapped;

        private string _leftButtonText;
        private bool _leftButtonVisible;

        private string _rightButtonText;
        private bool _rightButtonVisible;

        private string _text;
        private string _title;

        public FancyAlertDialog(string title, [NotNull] string text, [CanBeNull] string leftButtonText = null,
            [CanBeNull] EventHandler onLeftButtonTapped = null,
            [CanBeNull] string rightButtonText = null,
            [CanBeNull] EventHandler onRightButtonTapped = null,
            [CanBeNull] bool leftButtonRed = false)
        {
            Text = text;
            Title = title;
            LeftButtonText = leftButtonText ?? "";
            RightButtonText = rightButtonText ?? "";
            _onLeftTapped = onLeftButtonTapped;
            _onRightTapped = onRightButtonTapped;
            _leftButtonRed = leftButtonRed;

            // The button texts were replaced with "" above when null, so these null checks always
            // pass, and visibility depends only on whether a handler was given.
            RightButtonVisible = _rightButtonText != null && _onRightTapped != null;
            LeftButtonVisible = _leftButtonText != null && _onLeftTapped != null;

            // Set before InitializeComponent so that the bindings created while loading the XAML
            // resolve against this page's properties.
            BindingContext = this;
            InitializeComponent();
            // Must run after InitializeComponent, because the named labels and layouts it
            // recolours only exist once the XAML is loaded.
            BuildButtons();
        }

        [CanBeNull]
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                // Passing null reports that all properties changed, so every binding on the page
                // refreshes.
                OnPropertyChanged(null);
            }
        }

        [NotNull]
        public string Text
        {
            get => _text;
            set
            {
                // Rejects null with ArgumentNullException, so the constructor also throws when
                // given a null message.
                _text = value ?? throw new ArgumentNullException(nameof(value));
                OnPropertyChanged(null);
            }
        }

        [CanBeNull]
        public string RightButtonText
        {
            get => _rightButtonText;
            set
            {
                _rightButtonText = value;
                OnPropertyChanged(null);
            }
        }

        [CanBeNull]
        public string LeftButtonText
        {
            get => _leftButtonText;
            set
            {
                _leftButtonText = value;
                OnPropertyChanged(null);
            }
        }

        [NotNull]
        public bool RightButtonVisible
        {
            get => _rightButtonVisible;
            set
            {
                _rightButtonVisible = value;
                OnPropertyChanged(null);
            }
        }

        [NotNull]
        public bool LeftButtonVisible
        {
            get => _leftButtonVisible;
            set
            {
                _leftButtonVisible = value;
                OnPropertyChanged(null);
            }
        }

        private void BuildButtons()
        {
            // Only when this flag is set does the left button get white text on the "Accent"
            // resource colour, and the right button grey text on "Secondary". Otherwise the XAML's
            // colours are kept.
            if (_leftButtonRed)
            {
                LeftLabel.TextColor = Color.White;
                LeftLayout.BackgroundColor = (Color)Application.Current.Resources["Accent"];
                RightLabel.TextColor = Color.FromHex("#808080");
                RightLayout.BackgroundColor = (Color)Application.Current.Resources["Secondary"];
            }
        }

        public void OnLeftButtonTapped(object sender, EventArgs eventArgs)
        {
            // Forwards the tap to the caller's handler and does nothing when none was given. It
            // does not close the popup itself.
            _onLeftTapped?.Invoke(sender, eventArgs);
        }

        public void OnRightButtonTapped(object sender, EventArgs e)
        {
            _onRightTapped?.Invoke(sender, e);
        }
    }
}

/*
 * Builds a bottom panel that grows and shrinks to show a row of floating action buttons with
 * optional captions. A click toggles the panel: it rotates the arrow, animates the panel height
 * between the closed and opened values, then scales each button in or out one after another. The
 * `_isAnimating` flag makes clicks during a toggle do nothing. `StatedFloatingActionButton` adds
 * ready, loading and disabled states, each applying a built-in look before an optional caller
 * callback.
 */
using System;
using Telneria.Annotations;
using Telneria.Helpers;
using Telneria.Templates;
using Telneria.Styles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace Telneria.GraphicElements
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpandableBottomPanel : ContentView
    {
        public static readonly BindableProperty PanelTitleProperty = BindableProperty.Create("PanelTitle", typeof(string),
            typeof(ExpandableBottomPanel), "default", BindingMode.OneWay);

        /// <summary>
        /// Set only through `Buttons`, which rejects null, so `BuildButtons` can loop over it
        /// without a check.
        /// </summary>
        private ExpandableBottomPanelButton[] _buttons;
        private double _closedHeight;
        /// <summary>
        /// True from the start of a toggle until its height animation finishes; other toggle calls
        /// return at once in that time.
        /// </summary>
        public bool _isAnimating;
        private double _openHeight;

        public ExpandableBottomPanel()
        {
            // Heights are in device-independent units and differ between iOS and other platforms.
            ClosedHeight = Device.RuntimePlatform == "iOS" ? 50 : 30;
            OpenedHeight = Device.RuntimePlatform == "iOS" ? 180 : 150;
            // The panel is its own binding source, so bindings in its markup read its own
            // properties.
            BindingContext = this;
            _isAnimating = false;
            IsOpen = false;
            // The array is empty, so `BuildButtons` adds nothing to `FloatingActionButtonsLayout`,
            // which does not exist before `InitializeComponent`.
            Buttons = new ExpandableBottomPanelButton[] { };
            InitializeComponent();
            BuildButtons();
        }

        [NotNull]
        public string PanelTitle
        {
            get => (string) GetValue(PanelTitleProperty);
            set => SetValue(PanelTitleProperty, value);
        }

        public double ClosedHeight
        {
            get => _closedHeight;
            set
            {
                _closedHeight = value;
                // Raises the change notification so bindings on this panel pick up the new height.
                OnPropertyChanged("ClosedHeight");
            }
        }

        public double OpenedHeight
        {
            get => _openHeight;
            set
            {
                _openHeight = value;
                OnPropertyChanged("OpenedHeight");
            }
        }

        /// <summary>
        /// A plain flag with no change notification, flipped only by `ExpandiblePanelAnimation`.
        /// </summary>
        public bool IsOpen { get; set; }

        [NotNull]
        [ItemNotNull]
        public ExpandableBottomPanelButton[] Buttons
        {
            get => _buttons;
            set
            {
                _buttons = value ?? throw new ArgumentNullException(nameof(value));
                BuildButtons();
            }
        }

        /// <summary>
        /// Wraps each button with its caption and adds it at scale 0, so it stays hidden until
        /// `PopInButtons` grows it.
        /// </summary>
        private void BuildButtons()
        {
            foreach (var btn in Buttons)
            {
                var multipurposeButton = GetFABWithText(btn);
                multipurposeButton.Scale = 0;
                FloatingActionButtonsLayout.Children.Add(multipurposeButton);
            }
        }

        private void ImageButton_OnClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => { ExpandiblePanelAnimation(); });
        }

        /// <summary>
        /// Each call flips `IsOpen`. Opening makes the layout visible, grows the height over 500
        /// ms, and only then pops the buttons in. Closing starts popping the buttons out and
        /// shrinks the height at the same time, then hides the layout.
        /// </summary>
        public void ExpandiblePanelAnimation()
        {
            if (_isAnimating)
                return;

            _isAnimating = true;
            // Rotates 180 degrees relative to the current angle, so the arrow points the other way
            // after each toggle.
            ArrowButton.RelRotateTo(180, 200, Easing.BounceIn);
            IsOpen = !IsOpen;

            if (IsOpen)
            {
                FloatingActionButtonsLayout.IsVisible = true;
                var panelAnimation = new Animation(
                    v => PanelLayout.HeightRequest = v,
                    ClosedHeight,
                    OpenedHeight);

                panelAnimation.Commit(
                    this,
                    "ExpandiblePanelOpeningAnimation",
                    16,
                    500,
                    Easing.CubicIn,
                    (a, b) =>
                    {
                        PopInButtons(0);
                        // The flag clears as soon as the pop-in chain starts, not when the last
                        // button has finished growing.
                        _isAnimating = false;
                    });
            }
            else
            {
                PopOutButtons(0);
                var panelAnimation = new Animation(
                    v => PanelLayout.HeightRequest = v,
                    OpenedHeight,
                    ClosedHeight);

                panelAnimation.Commit(
                    this,
                    "ExpandiblePanelClosingAnimation",
                    16,
                    500,
                    Easing.CubicOut,
                    (a, b) =>
                    {
                        FloatingActionButtonsLayout.IsVisible = false;
                        _isAnimating = false;
                    });
            }
        }

        /// <summary>
        /// Animates the children one at a time. Each 100 ms scale-up starts the next index when it
        /// finishes. With three buttons, indexes 0, 1 and 2 run one after another, and index 3
        /// equals the count and stops the chain.
        /// </summary>
        private void PopInButtons(int index)
        {
            if (index == FloatingActionButtonsLayout.Children.Count)
                return;

            var button = FloatingActionButtonsLayout.Children[index];
            var anim = new Animation(
                v => button.Scale = v,
                0, 1);

            anim.Commit(
                this,
                "ScaleBtn",
                16,
                100,
                Easing.BounceIn,
                (a, b) => PopInButtons(index + 1));
        }

        /// <summary>
        /// Mirrors `PopInButtons`, scaling each child from 1 to 0 in turn, starting at the first
        /// child.
        /// </summary>
        private void PopOutButtons(int index)
        {
            if (index == FloatingActionButtonsLayout.Children.Count)
                return;

            var button = FloatingActionButtonsLayout.Children[index];
            var anim = new Animation(
                v => button.Scale = v,
                1, 0);

            anim.Commit(
                this,
                "ScaleBtn",
                16,
                100,
                Easing.BounceIn,
                (a, b) => PopOutButtons(index + 1));
        }
        
        /// <summary>
        /// The button sits above its caption. When `Text` is null, the stack holds only the button.
        /// </summary>
        private StackLayout GetFABWithText(ExpandableBottomPanelButton button)
        {
            var sl = new StackLayout();
            sl.Children.Add(button.Button);
            if (button.Text != null)
                sl.Children.Add(new Label
                {
                    Text = button.Text,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Style = (Style) GeneralDevicesStyle.SharedInstance["ContentStyle"],
                    WidthRequest = 2000,
                    HorizontalTextAlignment = TextAlignment.Center
                });
            return sl;
        }
    }

    /// <summary>
    /// Pairs a stateful button with an optional caption shown beneath it in the panel.
    /// </summary>
    public class ExpandableBottomPanelButton
    {
        public StatedFloatingActionButton Button;
        public string Text;

        public ExpandableBottomPanelButton(StatedFloatingActionButton button, string text = null)
        {
            Text = text;
            Button = button;
        }
    }
    
    /// <summary>
    /// Adds three visual states to a floating action button. Callbacks left as null fall back to
    /// the built-in defaults.
    /// </summary>
    public class StatedFloatingActionButton : FloatingActionButton
    {
        private readonly Action<StatedFloatingActionButton> _onDisabled;
        private readonly Action<StatedFloatingActionButton> _onLoading;
        private readonly Action<StatedFloatingActionButton> _onReady;

        public StatedFloatingActionButton(ImageSource imageSource, EventHandler onTap, EventHandler onLongPress = null,
            Action<StatedFloatingActionButton> onReady = null,
            Action<StatedFloatingActionButton> onDisabled = null, Action<StatedFloatingActionButton> onLoading = null,
            double dimen = 50, double contentDimen = 20, double cornerRadiusDimen = -1) : base(imageSource, onTap,
            onLongPress, dimen, contentDimen, cornerRadiusDimen)
        {
            _onReady = onReady ?? DefaultReady;
            _onDisabled = onDisabled ?? DefaultDisabled;
            _onLoading = onLoading ?? DefaultLoading;
        }

        /// <summary>
        /// The ready state clears the loading flag and sets a white background.
        /// </summary>
        private void DefaultReady(StatedFloatingActionButton btn)
        {
            IsLoading = false;
            BkgColor = Color.White;
        }

        /// <summary>
        /// The loading state only sets the loading flag and leaves the background color unchanged.
        /// </summary>
        private void DefaultLoading(StatedFloatingActionButton btn)
        {
            IsLoading = true;
        }

        /// <summary>
        /// The disabled state clears the loading flag and sets a gray background.
        /// </summary>
        private void DefaultDisabled(StatedFloatingActionButton btn)
        {
            IsLoading = false;
            BkgColor = Color.Gray;
        }

        /// <summary>
        /// The default runs first, then the stored callback. When no callback was given, the stored
        /// one is the default, so it runs twice with the same result.
        /// </summary>
        public void SetLoading()
        {
            DefaultLoading(this);
            _onLoading(this);
        }

        public void SetReady()
        {
            DefaultReady(this);
            _onReady(this);
        }

        public void SetDisabled()
        {
            DefaultDisabled(this);
            _onDisabled(this);
        }
    }
}

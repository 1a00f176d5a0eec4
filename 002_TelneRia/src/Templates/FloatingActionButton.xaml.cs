/*
 * Builds a reusable Xamarin.Forms button view that shows either an image or a supplied child view,
 * with sizing, corner radius and loader values exposed as bindable or change-notifying properties.
 * The image constructor fills in sizes, picks platform-specific corner radius and loader margin,
 * and sets the view as its own binding context before InitializeComponent runs. The child
 * constructor instead adds the given view to FloatingActionButtonGrid once the component is
 * initialized. OnTapK and OnLongPressK take MR.Gestures tap and long-press arguments and pass them
 * on to the stored handlers.
 */
using MR.Gestures;
using Telneria.Converters;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FloatingActionButton : Xamarin.Forms.ContentView
    {
        public static readonly BindableProperty BkgColorProperty = BindableProperty.Create(
            nameof(BkgColor),
            typeof(Color),
            typeof(FloatingActionButton)
        );

        /// <summary>
        /// Registered under the name ImageSource although the property wrapper is called Source, so
        /// bindings by name must use ImageSource.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
            "ImageSource",
            typeof(ImageSource),
            typeof(FloatingActionButton)
        );

        public static readonly BindableProperty LoaderColorProperty = BindableProperty.Create(
            nameof(LoaderColor),
            typeof(Color),
            typeof(FloatingActionButton)
        );

        private double _cornerRadiusDimen;
        /// <summary>
        /// The starting values 20 and 50 match the image constructor's defaults, so every
        /// constructor ends up with the same sizes unless they are overridden.
        /// </summary>
        protected double _contentDimen = 20;
        protected double _dimen = 50;
        protected Aspect _imageAspect;
        /// <summary>
        /// Nullable so that an unset value can be told apart, letting the getter fall back to
        /// CenterAndExpand.
        /// </summary>
        protected LayoutOptions? _imageHorizontalOptions;
        protected LayoutOptions? _imageVerticalOptions;
        protected bool _isLoading;
        private double _marginLoader;
        protected EventHandler _onLongPress;
        protected EventHandler _onTap;

        public FloatingActionButton()
        {
            InitializeComponent();
        }

        public FloatingActionButton(ImageSource imageSource,
            EventHandler onTap,
            EventHandler onLongPress = null,
            double dimen = 50,
            double contentDimen = 20,
            double cornerRadiusDimen = -1
        )
        {

            // A value of -1 means no radius was given: iOS gets 25 and other platforms get 100, so
            // a default Android button ends with CornerRadiusDimen 100.
            if (cornerRadiusDimen == -1)
            {
                CornerRadiusDimen = Device.RuntimePlatform == Device.iOS ? 25 : 100;
            }
            else
            {
                CornerRadiusDimen = cornerRadiusDimen;
            }

            this.Source = imageSource;
            this.OnTap = onTap;
            this.OnLongPress = onLongPress;
            this.Dimen = dimen;
            this.ContentDimen = contentDimen;
            // Makes the view its own binding context, so bindings declared on it resolve against
            // these properties.
            this.BindingContext = this;
            this.IsLoading = false;
            // The loader margin is 0 on iOS and 10 elsewhere. Views built by the other
            // constructors keep the field default of 0.
            this.MarginLoader = Device.RuntimePlatform == Device.iOS ? 0 : 10;

            InitializeComponent();
        }

        /// <summary>
        /// Dimen and ContentDimen keep their field defaults of 50 and 20, and CornerRadiusDimen
        /// stays 0 because this constructor never sets it.
        /// </summary>
        public FloatingActionButton(View child, EventHandler onTap)
        {
            this.OnTap = onTap;
            this.BindingContext = this;
            this.IsLoading = false;

            InitializeComponent();
            // Must come after InitializeComponent, which creates FloatingActionButtonGrid. Before
            // that call the grid is not yet available.
            FloatingActionButtonGrid.Children.Add(child);
        }

        /// <summary>
        /// Backed by a plain field, so only the PropertyChanged notification tells bindings that
        /// the value changed.
        /// </summary>
        public bool IsLoading
        {
            get => (_isLoading);
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public EventHandler OnTap
        {
            get
            {
                return _onTap;
            }
            set
            {
                _onTap = value;
                OnPropertyChanged(nameof(OnTap));
            }
        }

        public EventHandler OnLongPress
        {
            get
            {
                return _onLongPress;
            }
            set
            {
                _onLongPress = value;
                OnPropertyChanged(nameof(OnLongPress));
            }
        }

        public ImageSource Source
        {
            get
            {
                return (ImageSource)GetValue(ImageSourceProperty);
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }

        public Color BkgColor
        {
            get
            {
                return (Color)GetValue(BkgColorProperty);
            }
            set
            {
                SetValue(BkgColorProperty, value);
            }
        }

        public Color LoaderColor
        {
            get
            {
                return (Color)GetValue(LoaderColorProperty);
            }
            set
            {
                SetValue(LoaderColorProperty, value);
                // Raises PropertyChanged for LoaderColor on every assignment, even when SetValue
                // receives an unchanged value.
                OnPropertyChanged(nameof(LoaderColor));
            }
        }

        public double Dimen
        {
            get
            {
                return _dimen;
            }
            set
            {
                _dimen = value;
                OnPropertyChanged(nameof(Dimen));
            }
        }

        public double MarginLoader
        {
            get
            {
                return _marginLoader;
            }
            set
            {
                _marginLoader = value;
                OnPropertyChanged(nameof(MarginLoader));
            }
        }

        public double CornerRadiusDimen
        {
            get
            {
                return _cornerRadiusDimen;
            }
            set
            {
                _cornerRadiusDimen = value;
                OnPropertyChanged(nameof(CornerRadiusDimen));
            }
        }

        public double ContentDimen
        {
            get
            {
                return _contentDimen;
            }
            set
            {
                _contentDimen = value;
                OnPropertyChanged(nameof(ContentDimen));
            }
        }

        public LayoutOptions ImageHorizontalOptions
        {
            get
            {
                // Returns CenterAndExpand until a value is assigned. After that the stored option
                // is returned.
                return _imageHorizontalOptions ?? LayoutOptions.CenterAndExpand;
            }
            set
            {
                _imageHorizontalOptions = value;
                OnPropertyChanged(nameof(ImageHorizontalOptions));
            }
        }

        public LayoutOptions ImageVerticalOptions
        {
            get
            {
                return _imageVerticalOptions ?? LayoutOptions.CenterAndExpand;
            }
            set
            {
                _imageVerticalOptions = value;
                OnPropertyChanged(nameof(ImageVerticalOptions));
            }
        }

        public Aspect ImageAspect
        {
            // With no assignment this returns the enum default, AspectFit.
            get
            {
                return _imageAspect;
            }
            set
            {
                _imageAspect = value;
                OnPropertyChanged(nameof(ImageAspect));
            }
        }

        public void OnTapK(object sender, TapEventArgs e)
        {
            // If no handler is set the tap is ignored. The MR.Gestures TapEventArgs is passed on
            // as the EventArgs of a plain EventHandler.
            OnTap?.Invoke(sender, e);
        }

        public void OnLongPressK(object sender, LongPressEventArgs longPressEventArgs)
        {
            // Forwards long presses the same way, and does nothing when OnLongPress is null, as it
            // is by default in the image constructor.
            OnLongPress?.Invoke(sender, longPressEventArgs);
        }
    }
}

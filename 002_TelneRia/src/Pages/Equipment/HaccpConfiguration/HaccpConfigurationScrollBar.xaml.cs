using Telneria.Helpers;
using Telneria.Models.Api;
using Telneria.Styles;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.HaccpConfiguration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HaccpConfigurationScrollBar : ContentView
    {
        /// <summary>
        /// Min property
        /// </summary>
        public static readonly BindableProperty MinProperty = BindableProperty.Create(nameof(Min), typeof(double), typeof(HaccpConfigurationScrollBar), -77.2);

        /// <summary>
        /// Gets or sets the lower bound of the in-range band.
        /// </summary>
        /// <value>
        /// The lower bound of the in-range band.
        /// </value>
        public double Min
        {
            get
            {
                return (double)GetValue(MinProperty);
            }
            set
            {
                SetValue(MinProperty, value);
                SetUpBar();
            }
        }

        /// <summary>
        /// Max property
        /// </summary>
        public static readonly BindableProperty MaxProperty = BindableProperty.Create(nameof(Max), typeof(double), typeof(HaccpConfigurationScrollBar), 43.3);

        /// <summary>
        /// Gets or sets the upper bound of the in-range band.
        /// </summary>
        /// <value>
        /// The upper bound of the in-range band.
        /// </value>
        public double Max
        {
            get
            {
                return (double)GetValue(MaxProperty);
            }
            set
            {
                SetValue(MaxProperty, value);
                SetUpBar();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HaccpConfigurationScrollBar"/> class.
        /// </summary>
        public HaccpConfigurationScrollBar(double min, double max)
        {
            Min = min;
            Max = max;
            InitializeComponent();
            SetUpBar();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HaccpConfigurationScrollBar" /> class.
        /// </summary>
        public HaccpConfigurationScrollBar()
        {
            BindingContext = this;
            InitializeComponent();
            SetUpBar();
        }

        /// <summary>
        /// Builds the coloured temperature bands and scrolls to the middle.
        /// </summary>
        async void SetUpBar()
        {
            // Min and Max setters call this before InitializeComponent has created G, so it must
            // return early. The constructor rebuilds the bar once the grid exists.
            if (G == null)
                return;
            G.Children.Clear();
            // There are 11 columns: five cold, the in-range one at index 5 (the wide 120 column),
            // and five hot. coldColors and hotColors each need at least five entries.
            for (int i = 0; i < 11; i++)
            {
                var c = Color.FromHex(Diagnostic.inRangeColor);
                var t = Min;
                if (i < 5)
                {
                    // For Min = 2, columns 0..4 are labelled -3..1 and use coldColors[4] down to
                    // coldColors[0], so the colour nearest the range is index 0.
                    t = Min - (5 - i);
                    c = Color.FromHex(Diagnostic.coldColors[5 - i - 1]);
                }
                else if (i > 5)
                {
                    // The first hot column (i = 6) is labelled Max itself, and the last is Max +
                    // 4. For Max = 8, the labels run 8..12.
                    t = Max + (i - 5 - 1);
                    c = Color.FromHex(Diagnostic.hotColors[i - 5 - 1]);
                }
                G.Children.Add(new AbsoluteLayout
                {
                    BackgroundColor = c,
                    HeightRequest = 15
                }, i, 0);

                G.Children.Add(new Label
                {
                    Text = t.ToString() + AppSettingsHelper.TemperatureUnitOfMeasureText,
                    FontSize = 10,
                    Style = (Style)GeneralDevicesStyle.SharedInstance["ContentStyle"]
                }, i, 1);
            }
            // The delay gives layout time to set ContentSize before scrolling. Setting Min and
            // then Max starts separate rebuilds, each of which scrolls on its own.
            await Task.Delay(1000);
            GoToMid();
        }

        /// <summary>
        /// Goes to mid.
        /// </summary>
        public void GoToMid()
        {
            // The content is 10 × 40 + 120 = 520 wide, so its middle (260) is the centre of the
            // in-range column (200 + 60).
            SView.ScrollToAsync((SView.ContentSize.Width - SView.Width) / 2, 0, true);
        }
    }
}

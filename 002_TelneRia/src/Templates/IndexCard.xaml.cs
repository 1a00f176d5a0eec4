/*
 * A reusable card view that holds two labelled numeric readings (a current and a past period) plus
 * a unit, a percentage, an arrow and a colour, all as bindable properties. A parent page can bind
 * or set each one independently. Each property is a static BindableProperty registration paired
 * with a CLR wrapper that reads and writes through it. Percentage, Arrow and Color are plain
 * strings, so any formatting or choice of arrow or colour is done by whoever sets them.
 */
namespace Telneria.Templates {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndexCard : ContentView {
        public IndexCard() {
            // Builds the child elements from the XAML, which XamlCompilation compiles at build
            // time. It must run before anything touches named elements from that markup.
            this.InitializeComponent();
        }

        /// <summary>
        /// Registered with owner type IndexCard so the binding system finds it under the name
        /// CurrentPeriodName.
        /// </summary>
        public static readonly BindableProperty CurrentPeriodNameProperty =
               BindableProperty.Create(nameof(CurrentPeriodName), typeof(string),
                   typeof(IndexCard), null);

        public string CurrentPeriodName {
            // Keep the wrapper to GetValue/SetValue only, because XAML bindings write through
            // SetValue directly and bypass this setter.
            get { return (string)GetValue(CurrentPeriodNameProperty); }
            set { SetValue(CurrentPeriodNameProperty, value); }
        }

        /// <summary>
        /// A double value, so the unit and any rounding are left to the markup or to the caller.
        /// </summary>
        public static readonly BindableProperty CurrentPeriodValueProperty =
               BindableProperty.Create(nameof(CurrentPeriodValue), typeof(double),
                   typeof(IndexCard), null);

        public double CurrentPeriodValue {
            get { return (double)GetValue(CurrentPeriodValueProperty); }
            set { SetValue(CurrentPeriodValueProperty, value); }
        }

        public static readonly BindableProperty UnitOfMeasureProperty =
                   BindableProperty.Create(nameof(UnitOfMeasure), typeof(string),
                       typeof(IndexCard), null);

        public string UnitOfMeasure {
            get { return (string)GetValue(UnitOfMeasureProperty); }
            set { SetValue(UnitOfMeasureProperty, value); }
        }

        public static readonly BindableProperty PastPeriodNameProperty =
               BindableProperty.Create(nameof(PastPeriodName), typeof(string),
                   typeof(IndexCard), null);

        public string PastPeriodName {
            get { return (string)GetValue(PastPeriodNameProperty); }
            set { SetValue(PastPeriodNameProperty, value); }
        }

        public static readonly BindableProperty PastPeriodValueProperty =
               BindableProperty.Create(nameof(PastPeriodValue), typeof(double),
                   typeof(IndexCard), null);

        public double PastPeriodValue {
            get { return (double)GetValue(PastPeriodValueProperty); }
            set { SetValue(PastPeriodValueProperty, value); }
        }

        /// <summary>
        /// A string rather than a number, so callers pass text that is already formatted for
        /// display.
        /// </summary>
        public static readonly BindableProperty PercentageProperty =
                   BindableProperty.Create(nameof(Percentage), typeof(string),
                       typeof(IndexCard), null);

        public string Percentage {
            get { return (string)GetValue(PercentageProperty); }
            set { SetValue(PercentageProperty, value); }
        }

        public static readonly BindableProperty ArrowProperty =
           BindableProperty.Create(nameof(Arrow), typeof(string),
               typeof(IndexCard), null);

        public string Arrow {
            get { return (string)GetValue(ArrowProperty); }
            set { SetValue(ArrowProperty, value); }
        }

        /// <summary>
        /// Stored as text; this member's name also hides the inherited Color type inside the class.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
          BindableProperty.Create(nameof(Color), typeof(string),
              typeof(IndexCard), null);

        public string Color {
            get { return (string)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
    }
}

/*
 * Shows one location's productivity figures in a list cell and lets its detail strip slide open or
 * shut. A bound Location flows through OnLocationPropertyChanged into the Location setter, which
 * fills the labels through UpdateLocationInfo. Open and Close animate AnimatedLayout's height.
 * Taps on the cell or its details area are passed to listeners as the two events, carrying the
 * current Location.
 */
using Telneria.Helpers;
using Telneria.Models.Api.LocationsModels;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Productivity.Widgets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductivityListItem : ContentView
    {
        /// <summary>
        /// End heights, in layout units, that Open and Close give AnimatedLayout.
        /// </summary>
        private const double OpenedHeight = 30;
        private const double ClosedHeight = 0;

        /// <summary>
        /// A binding changes the value through SetValue without the CLR setter, so the change
        /// handler assigns it again through Location to refresh the labels.
        /// </summary>
        public static readonly BindableProperty LocationProperty =
            BindableProperty.Create(
                nameof(Location),
                typeof(Location),
                typeof(ProductivityListItem),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnLocationPropertyChanged);

        public static readonly BindableProperty UnitOfMeasurementProperty =
            BindableProperty.Create(
              nameof(UnitOfMeasurement),
              typeof(string),
              typeof(ProductivityListItem),
              string.Empty,
              BindingMode.TwoWay,
              propertyChanged: OnUnitOfMeasurementChanged);

        public event EventHandler<ProductivityListItemEventArgs> OnItemSelected;
        public event EventHandler<ProductivityListItemEventArgs> OnDetailsRequested;
        bool _isOpen = false;

        public string UnitOfMeasurement
        {
            get
            {
                return (string)GetValue(UnitOfMeasurementProperty);
            }
            set
            {
                SetValue(UnitOfMeasurementProperty, value);
            }
        }

        public Location Location
        {
            get
            {
                return (Location)GetValue(LocationProperty);
            }
            set
            {
                SetValue(LocationProperty, value);
                // SetValue with an equal value raises no change, so the handler's reassignment
                // runs this refresh once instead of looping.
                UpdateLocationInfo();
            }
        }

        public ProductivityListItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Expects core, core.type and statistics to be set; sales may be null, giving "0" sales
        /// and a "0/5" rank. Sales totals are rounded with Math.Round's default to-even mode, so
        /// 12.5 shows "12" and 12.6 shows "13".
        /// </summary>
        private void UpdateLocationInfo()
        {
            LocationNameLbl.Text = Location.core.BaseDisplayName;

            // One item takes the singular text with "1"; any other count, including 0, takes the
            // plural text with the number.
            EquipmentNumberLabel.Text = Location.statistics.installedEquipment == 1
                ? string.Format(TranslationHelper.Translate("equipment_here_now"), "1")
                : string.Format(TranslationHelper.Translate("equipments_here_now"), Location.statistics.installedEquipment);

            LocationInfoLbl.Text = Location.core.code + " " + Location.core.type.category;

            //::Cifre prodotti e valutazione
            SalesNumberLbl.Text = Location.sales != null
                ? Math.Round(Location.sales.total).ToString(CultureInfo.InvariantCulture)
                : "0";

            RankStars.Value = Location.sales != null ? Location.sales.rank : 0;

            // The rank is scaled to five, so 0.8 shows "4/5", while the stars take the raw rank.
            RankValueLbl.Text = Location.sales != null
                ? string.Format("{0}/5", Location.sales.rank * 5)
                : "0/5";

            if(Location.sales != null)
            {
                // A negative rank hides the stars and replaces the score with the translated text
                // for missing sales info.
                if(Location.sales.rank < 0)
                {
                    RankStars.IsVisible = false;
                    RankValueLbl.Text = TranslationHelper.Translate("generic_sales_info_absent");
                }
            }
        }

        public void Open()
        {
            Task.Run(() =>
            {
                // Grows from 0 to 30 over 500 ms, with a new value every 16 ms.
                new Animation(v => AnimatedLayout.HeightRequest = v, 0, OpenedHeight)
                    .Commit(this, "ProductivityListItemOpeningAnimation", 16, 500, Easing.CubicIn);
            });
        }

        public void Close()
        {
            Task.Run(() =>
            {
                // Shrinks from the current height, so an item that is only partly open still ends
                // at 0.
                new Animation(v => AnimatedLayout.HeightRequest = v, AnimatedLayout.Height, ClosedHeight)
                    .Commit(this, "ProductivityListItemClosingAnimation", 16, 500, Easing.CubicOut);
            });
        }

        private static void OnLocationPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var item = ((ProductivityListItem)bindable);
            // A cell the list lets go of (a new search clears it) is unbound: nothing to show.
            if (newValue == null)
                return;
            item.Location = (Location)newValue;
        }

        private static void OnUnitOfMeasurementChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var item = ((ProductivityListItem)bindable);
            // A null value leaves the label with no text.
            item.UMLbl.Text = newValue?.ToString();
        }

        private void OnLayoutTapped(object sender, EventArgs e)
        {
            // Location can be null here if the cell was never bound.
            OnItemSelected?.Invoke(this, new ProductivityListItemEventArgs(Location));
        }

        private void OnDetailsLayoutTapped(object sender, EventArgs e)
        {
            OnDetailsRequested?.Invoke(this, new ProductivityListItemEventArgs(Location));
        }
    }
}

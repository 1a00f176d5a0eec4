/*
 * Renders one product test entry as a view that is its own binding source. The constructor turns a
 * ProductWidgetData into display strings, substituting fallbacks for missing values, then binds
 * the XAML to those properties.
 */
using Telneria.ViewModels.EquipmentPageVM.DeviceTests;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.DeviceTests.Details
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceProductWidgetWithData : ContentView
    {

        public DeviceProductWidgetWithData(ProductWidgetData consumptionTest)
        {

            Test = consumptionTest;
            // Null image fields fall back to fixed values, so the bound image and background
            // always receive a string.
            ImageBg = Test.ProductImageBackground ?? "WhiteSmoke";
            ImageImageSource = Test.ProductImageHref ?? "ic_close";
            // For example, Quantity 5 with unit "ml" gives "5 ml"; a null Quantity gives "-".
            ProductQuantity = Test.Quantity.HasValue ? $"{Test.Quantity} {Test.UnitOfMeasurement}" : "-";
            // Water entries always show "-", even when a syrup quantity is present.
            SyrupQuantity = Test.QuantityOfSyrup.HasValue && !Test.IsWater ? $"{Test.QuantityOfSyrup} {Test.UnitOfMeasurement}" : "-";
            Index = Test.Index.ToString();

            // Binding to the view itself lets the XAML read the strings prepared above.
            BindingContext = this;

            InitializeComponent();

        }

        private ProductWidgetData _test;

        /// <summary>
        /// Each setter raises OnPropertyChanged, so later assignments refresh the bound controls.
        /// </summary>
        public ProductWidgetData Test
        {
            get => _test;
            set
            {
                _test = value;
                OnPropertyChanged();
            }
        }

        private string _imageSource;

        public string ImageImageSource
        {
            get => _imageSource;
            set
            {
                _imageSource = value;
                OnPropertyChanged();
            }
        }

        private string _imageBg;

        public string ImageBg
        {
            get => _imageBg;
            set
            {
                _imageBg = value;
                OnPropertyChanged();
            }
        }

        private string _productQuantity;

        public string ProductQuantity
        {
            get => _productQuantity;
            set
            {
                _productQuantity = value;
                OnPropertyChanged();
            }
        }

        private string _syrup;

        public string SyrupQuantity
        {
            get => _syrup;
            set
            {
                _syrup = value;
                OnPropertyChanged();
            }
        }

        private string _index;

        public string Index
        {
            get => _index;
            set
            {
                _index = value;
                OnPropertyChanged();
            }
        }

    }
}

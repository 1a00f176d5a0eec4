/*
 * Page built in code that shows a device test's detail through a DeviceTestReadingViewModel. The
 * constructor builds a spinner, an error label and a scrollable result view. Their visibility is
 * bound to the view model's IsLoading, IsError and IsSuccess. OnAppearing sets the model to
 * loading and fetches the data. On success it refills the readings labels and product tiles, then
 * sets success; if the fetch fails it sets error. The title's translation key depends on
 * isFlowmeter.
 */
using System.Linq;
using Telneria.Helpers;
using Telneria.Models.Api.DeviceModels;
using Telneria.ViewModels.EquipmentPageVM.DeviceTests;
using Xamarin.Forms;

namespace Telneria.Pages.DeviceTests.Details
{
    /// <summary>
    /// The detail of a reading test, or of a flowmeter test (isFlowmeter): its result, its
    /// readings and one tile per dispenser it measured.
    /// </summary>
    public class DeviceReadingTestDetailPage : ContentPage
    {
        private readonly DeviceTestReadingViewModel _model;
        /// <summary>
        /// Created here so the constructor can place it in the layout before any data exists.
        /// OnAppearing fills it with one label per reading.
        /// </summary>
        private readonly StackLayout _readingsLayout = new StackLayout { Spacing = 4 };
        /// <summary>
        /// Product tiles wrap onto further rows as needed, starting from the left.
        /// </summary>
        private readonly FlexLayout _productsLayout = new FlexLayout { Wrap = FlexWrap.Wrap, JustifyContent = FlexJustify.Start };

        public DeviceReadingTestDetailPage(DeviceTest test, TelemetryDeviceCore telemetryDeviceCore, bool isFlowmeter = false)
        {
            BindingContext = _model = new DeviceTestReadingViewModel(test, telemetryDeviceCore, isFlowmeter);
            Title = TranslationHelper.Translate(isFlowmeter ? "flowmeters_test" : "reading_test");
            BackgroundColor = Color.WhiteSmoke;

            var loading = new ActivityIndicator { IsRunning = true, VerticalOptions = LayoutOptions.CenterAndExpand };
            loading.SetBinding(IsVisibleProperty, nameof(DeviceTestReadingViewModel.IsLoading));

            var error = new Label
            {
                Text = TranslationHelper.Translate("generic_unexpected_error"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            error.SetBinding(IsVisibleProperty, nameof(DeviceTestReadingViewModel.IsError));

            var deviceLabel = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold };
            deviceLabel.SetBinding(Label.TextProperty, nameof(DeviceTestReadingViewModel.DeviceName));
            var dateLabel = new Label { FontSize = 14 };
            dateLabel.SetBinding(Label.TextProperty, nameof(DeviceTestReadingViewModel.Date));
            var resultLabel = new Label { FontSize = 16 };
            resultLabel.SetBinding(Label.TextColorProperty, nameof(DeviceTestReadingViewModel.ResultColor));
            // Data.Passed is a path into the view model's Data. The converter turns that bool into
            // a translated passed or failed text.
            resultLabel.SetBinding(Label.TextProperty, new Binding("Data.Passed",
                converter: new PassedTextConverter()));

            var content = new StackLayout
            {
                Padding = new Thickness(15),
                Children = { deviceLabel, dateLabel, resultLabel, _readingsLayout, _productsLayout }
            };
            var success = new ScrollView { Content = content };
            success.SetBinding(IsVisibleProperty, nameof(DeviceTestReadingViewModel.IsSuccess));

            Content = new StackLayout { Children = { loading, error, success } };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Set back to loading on every appearance, because the fetch below runs again each
            // time the page appears.
            _model.SetLoading();
            if (await _model.FetchData())
            {
                // Both layouts are cleared before they are refilled, so repeated appearances do
                // not duplicate labels or tiles.
                _readingsLayout.Children.Clear();
                foreach (var reading in _model.Readings)
                {
                    _readingsLayout.Children.Add(new Label { Text = reading, FontSize = 14 });
                }
                _productsLayout.Children.Clear();
                // Tiles are ordered by each product's Index, not by the order Products returns
                // them.
                foreach (var product in _model.Products.OrderBy(p => p.Index))
                {
                    _productsLayout.Children.Add(new DeviceProductWidgetWithData(product));
                }
                // Success is set only after both layouts are filled, so the result view becomes
                // visible with its content already in place.
                _model.SetSuccess();
            }
            else
            {
                _model.SetError();
            }
        }

        /// <summary>Shows the result of the test as "passed" or "failed".</summary>
        private class PassedTextConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                TranslationHelper.Translate(value is bool passed && passed ? "test_passed" : "test_failed");

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                throw new System.NotSupportedException();
        }
    }
}

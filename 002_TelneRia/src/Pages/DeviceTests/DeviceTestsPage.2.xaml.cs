using System;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Models.Api.DeviceModels;
using static Telneria.Models.Api.DeviceModels.DeviceTest;
using Telneria.Pages.DeviceTests.Details;
using Telneria.ViewModels.EquipmentPageVM.DeviceTests;
using Syncfusion.Buttons.XForms.SfChip;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.DeviceTests {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceTestsPage : ContentPage {
        readonly DeviceTestsViewModel _model;
        readonly TelemetryDeviceCore  _telemetryDeviceCore;

        /// <summary>
        /// _model is set before InitializeComponent, so it exists if SelectionChanged fires while
        /// the XAML loads.
        /// </summary>
        public DeviceTestsPage(TelemetryDeviceCore deviceCore) {
            _telemetryDeviceCore = deviceCore;

            _model       = new DeviceTestsViewModel();
            BindingContext = _model;

            InitializeComponent();
        }

        /// <summary>
        /// Runs on every appearance, so returning from a detail page reloads the list.
        /// </summary>
        protected override async void OnAppearing() {
            base.OnAppearing();
            await FetchData(_telemetryDeviceCore.guid);
        }

        async Task FetchData(string deviceGuid) {
            _model.SetLoading();
            var esit = await _model.FetchTests(deviceGuid);
            // Reapplies the selected chips so the fresh list stays filtered.
            _model.ApplyFilter(_model.SelectedChips.Select(chip => chip.Type));
            // Keeps the spinner up 700 ms more before switching state.
            await Task.Delay(700);
            if (esit) {
                _model.SetSuccess();
            } else {
                _model.SetError();
            }
        }

        void OnSelectionChanged(object sender, Syncfusion.Buttons.XForms.SfChip.SelectionChangedEventArgs e) {
            _model.ApplyFilter(_model.SelectedChips.Select(chip => chip.Type));
        }

        void OnDeviceTestSelected(object sender, ItemTappedEventArgs e) {
            CommonHelper.ManageDoubleClick(async () => {
                // Flowmeter reuses the reading page with its flag set; ALL and unknown types
                // throw.
                Page page = ((DeviceTestWrapper) e.Item).Test.GetTestType() switch {
                    DeviceTestType.INSTALLATION => new DeviceInstallationTestDetailPage(
                        ((DeviceTestWrapper) e.Item).Test, _telemetryDeviceCore),
                    DeviceTestType.READING => new DeviceReadingTestDetailPage(((DeviceTestWrapper) e.Item).Test, _telemetryDeviceCore),
                    DeviceTestType.FLOWMETER => new DeviceReadingTestDetailPage(((DeviceTestWrapper) e.Item).Test, _telemetryDeviceCore, true),
                    DeviceTestType.ALL => throw new ArgumentOutOfRangeException(),
                    _ => throw new ArgumentOutOfRangeException()
                };
                
                await App.NavigationService.NavigateAsync(page,true);
            });
        }

        async void SfPullToRefresh_OnPulling(object sender, PullingEventArgs e) {
            var ptr = (SfPullToRefresh) sender;
            ptr.IsRefreshing = true;
            // The pull indicator spins for a second before the fetch starts.
            await Task.Delay(1000);
            var esit = await _model.FetchTests(_telemetryDeviceCore.guid);
            _model.ApplyFilter(_model.SelectedChips.Select(chip => chip.Type));
            // Only failure changes page state; on success the shown list updates in place.
            if (!esit) {
                _model.SetError();
            }

            ptr.IsRefreshing = false;
        }
    }
}

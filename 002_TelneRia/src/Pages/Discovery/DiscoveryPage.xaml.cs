/*
 * Xamarin.Forms page that creates a DiscoveryPageViewModel as its binding context, gives it a
 * reference back to the page, and adds two bottom-panel buttons: one runs device search and the
 * other the nearest-equipment lookup. Each time the page appears, the view model refreshes before
 * it starts searching for devices. When the page disappears, the view model's BLE scan is disposed
 * and cleared.
 */
using Newtonsoft.Json;
using Telneria.GraphicElements;
using Telneria.Helpers;
using Telneria.Models;
using Telneria.Services;
using Telneria.ViewModels;
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using static Telneria.ViewModels.DiscoveryPageViewModel;

namespace Telneria.Pages.Discovery
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiscoveryPage : ContentPage
    {
        public static bool READY = false;
        public static string TAG = "DiscoveryPage";
        private readonly ExpandableBottomPanelButton _btnNearestEquipment;
        private readonly ExpandableBottomPanelButton _btnSearch;

        private readonly DiscoveryPageViewModel viewModel;

        public bool IsPlaying { get; set; }

        public DiscoveryPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new DiscoveryPageViewModel();
            viewModel._pageBuilder = this;
            IsPlaying = true;
            // IsPlaying is a plain auto-property that raises no change notice of its own, so the
            // notice is sent by hand here so bindings read true.
            OnPropertyChanged(nameof(IsPlaying));

            {
                var label = TranslationHelper.Translate("generic_search_by_device_nor_equipment");
                _btnSearch = new ExpandableBottomPanelButton(new StatedFloatingActionButton("ic_search", async (sender, args) =>
                {
                    viewModel.SearchDevice();
                    // Once SearchDevice returns, the button goes back to its ready state so it can
                    // be pressed again.
                    _btnSearch.Button.SetReady();
                }), label);
            }

            {

                var label = TranslationHelper.Translate("generic_the_nearest_equipment_nby_official_position");

                _btnNearestEquipment = new ExpandableBottomPanelButton(new StatedFloatingActionButton("ic_nearest_equipment_by_official_position", async (sender, args) =>
                {
                    viewModel.NearestEquipment();
                    _btnNearestEquipment.Button.SetReady();
                }), label);
            }

            BottomPanel.Buttons = new[] {_btnSearch, _btnNearestEquipment };


            BottomPanel.ExpandiblePanelAnimation();

        }


        private void OnDeviceTapped(object sender, ItemTappedEventArgs e) =>

            CommonHelper.ManageDoubleClick(() =>
            {
                // This cast throws if the list holds items of any other type.
                var telemetryDeviceAndTelemetryDeviceInstallation = (TelemetryDeviceAndTelemetryDeviceInstallation)e.Item;
                viewModel.OnDeviceTapped(telemetryDeviceAndTelemetryDeviceInstallation);

            });


        protected override async void OnAppearing()
        {
            // The refresh is awaited so the search starts only after it ends. base.OnAppearing
            // runs after both steps.
            await viewModel.ForceRefresh();
            viewModel.StartSearchingDevice();
            base.OnAppearing();
        }


        protected override void OnDisappearing()
        {

            try
            {
                // The null check covers a scan that was never started. Setting the field to null
                // stops a later disappearance from disposing the same scan again. Any exception is
                // swallowed so base.OnDisappearing still runs.
                viewModel.bleScan?.Dispose();

                viewModel.bleScan = null;
            }
            catch (Exception) { }
        

            base.OnDisappearing();
        }
    }
}

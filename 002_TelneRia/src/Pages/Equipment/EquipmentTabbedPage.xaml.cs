/*
 * Shows one equipment record as a tabbed page whose child pages share a single view model built
 * from the equipment GUID. The page hands itself to that view model and to the tools, device and
 * info pages, so they can read the equipment, telemetry device and disposables, switch tabs or
 * raise the IoT alarm through it. Each appearance reloads the equipment and sets up the child
 * pages only when that load succeeds. Each disappearance refreshes the optional parent list and
 * tears down the view model state.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.ViewModels;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentTabbedPage : ContentPage, IEquipmentTabPageCommunicator, IDisposable
    {
        public readonly EquipmentTabbedPageViewModel _viewModel;
        private readonly IEquipmentListViewModel _parentModel;

        public EquipmentTabbedPage(string equipmentGuid, IEquipmentListViewModel parentModel = null)
        {
            InitializeComponent();
            // Selects index 1, the data tab by the header mapping in the selection handler, before
            // the view model exists.
            GotoTab(1);

            BindingContext = _viewModel = new EquipmentTabbedPageViewModel(equipmentGuid, this);
            _parentModel = parentModel;
        }

        public void GotoTab(int index)
        {
            // An index at or past the item count is ignored, leaving the current selection
            // unchanged.
            if (index >= EquipmentTabs.Items.Count)
            {
                return;
            }

            EquipmentTabs.SelectedIndex = index;
        }

        public void ReloadPage()
        {
            // Reruns the whole appearance path, so the equipment is loaded again and every child
            // page is set up again.
            OnAppearing();
        }

        public Models.Api.EquipmentModels.Equipment GetEquipment()
        {
            return _viewModel.Equipment;
        }

        public TelemetryDevice GetTelemetryDevice()
        {
            return _viewModel.TelemetryDevice;
        }

        public CompositeDisposable GetDisposable()
        {
            return _viewModel.Destroyer;
        }

        public void KeepConnection()
        {
            _viewModel.KeepConnection();
        }

        private async Task LoadView()
        {
            DataPage.Init(_viewModel);
            ToolsPage.Init(this);
            // Only the device page is awaited, so the info page is set up after it finishes.
            await DevicePage.Init(this);
            InfoPage.Init(this);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (await _viewModel.LoadEquipment())
            {
                await LoadView();
            }
            EquipmentTabs.VisibleHeaderCount = -1;
        }

        protected override void OnDisappearing()
        {
            // The parent list is optional and defaults to null in the constructor.
            if (_parentModel != null)
            {
                _parentModel.Refresh();
            }

            if (_viewModel != null && _viewModel.EquipmentLiveViewModel != null)
            {
                _viewModel.EquipmentLiveViewModel.Destroy();
            }
            DataPage.Destroy();
            _viewModel.Destroy();

            base.OnDisappearing();
        }

        public void GoToDataTab(int index)
        {
            DataPage.GoToTab(index);
        }

        private void EquipmentTabs_OnSelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {
            // Exactly one header is flagged for indexes 0 info, 1 data, 2 IoT enabler and 3 tools;
            // any other index clears all four.
            InfoTabHeader.IsSelected = e.Index == 0;
            DataTabHeader.IsSelected = e.Index == 1;
            IotEnablerTabHeader.IsSelected = e.Index == 2;
            ToolsTabHeader.IsSelected = e.Index == 3;
        }

        public void Dispose()
        {
            EquipmentTabs?.Dispose();
            // Disposing the view model's disposable container also releases everything added to it
            // through GetDisposable.
            _viewModel.Destroyer.Dispose();
        }

        public void SetIotAlarm(bool serviceHasProblem)
        {
            IotEnablerTabHeader.IsAlarmVisible = serviceHasProblem;
        }
    }
}

/*
 * Code-behind for an equipment info tab. Init must run first: it creates the view model from the
 * communicator, makes it the binding context and copies its code, manufacturer and name into the
 * editable labels. Each label edit writes the new value back and calls PatchChanges. The
 * unfocused-entry action geocodes the view model's address and stores the first match as position
 * and map source. On any failure it restores the plant's stored geoposition and sets a translated
 * error, which the focused-entry action clears.
 */
using Telneria.Models.Api;
using Telneria.Templates;
using Telneria.ViewModels.EquipmentPageVM.Tabs;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Forms.GoogleMaps;
using Telneria.Helpers;

namespace Telneria.Pages.Equipment.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentInfoTab : ContentView
    {
        readonly Geocoder _geocoder;
        public EquipmentInfoTab()
        {
            InitializeComponent ();
            _geocoder = new Geocoder();
            OnEntryUnfocusedAction = async () =>
            {
                try
                {
                    // First() throws when no position matches, so an unknown address reaches the
                    // catch just like a geocoder failure.
                    var position = (await _geocoder.GetPositionsForAddressAsync(_viewModel.Address)).First();
                    _viewModel.Position.latitude = position.Latitude;
                    _viewModel.Position.longitude = position.Longitude;
                    _viewModel.SetMapSource(position.Latitude, position.Longitude);
                }
                catch
                {
                    // A clone is assigned, not the plant's stored position object itself.
                    _viewModel.Position = (GeoPosition)_viewModel.Equipment.equipmentInstallation.plant.location.geoPosition.Clone();
                    _viewModel.AddressError = TranslationHelper.Translate("generic_unable_to_find_the_address");
                }
            };
            OnEntryFocusedAction = () =>
            {
                _viewModel.AddressError = string.Empty;
            };
        }

        EquipmentInfoTabViewModel _viewModel;
        public void Init(Interfaces.IEquipmentTabPageCommunicator communicator)
        {
            // Every handler and action dereferences _viewModel, so none may run before Init.
            BindingContext = _viewModel = new EquipmentInfoTabViewModel(communicator);

            EquipmentCodeLabel.Value = _viewModel.EqCode;
            EquipmentManufacturerLabel.Value = _viewModel.EqManufacturerCode;
            EquipmentNameLabel.Value = _viewModel.EqName;
        }

        void OnMapTapped(object sender, EventArgs e)
        {
        }

        private Action OnEntryUnfocusedAction { get; }

        private Action OnEntryFocusedAction { get; }

        private void OnEquipmentNameChanged(object sender, EditableTextEventArgs e)
        {
            _viewModel.EqName = e.NewValue;
            // Each edit is sent at once, one field per call.
            _viewModel.PatchChanges();
        }

        private void OnEquipmentCodeChanged(object sender, EditableTextEventArgs e)
        {
            _viewModel.EqCode = e.NewValue;
            _viewModel.PatchChanges();
        }

        private void OnEquipmentManifacturerChanged(object sender, EditableTextEventArgs e)
        {
            _viewModel.EqManufacturerCode = e.NewValue;
            _viewModel.PatchChanges();
        }
    }
}

/*
 * Shows the equipment operations that the view model builds and sends each tapped option to its
 * flow. A flow can be a confirmation popup, a modal or pushed page, or a process object created
 * directly. The constructor sets the binding context, builds the XAML, and hides the widget when
 * there are no options. It then adds one SingleOperationWidget per option, and each one calls back
 * into OnOptionSelected with its option string. That string is compared against the view model's
 * option properties, so an option only does anything if its string equals one of those.
 */
using DynamicData;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Pages.Equipment.Settings;
using Telneria.Pages.Equipment.Settings.Haccp;
using Telneria.Templates.ValbeVan;
using Telneria.ViewModels;
using Telneria.ViewModels.AssociationProcess;
using Telneria.ViewModels.EquipmentPageVM.Calibration;
using Telneria.ViewModels.EquipmentPageVM.Widgets;
using Telneria.ViewModels.LocationMovementProcess;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Widget.OperationsWidget
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentOperationsWidget : ContentView
    {
        /// <summary>
        /// The host page is used to keep the connection alive on every selection and to switch tabs
        /// after a disassociation.
        /// </summary>
        private IEquipmentTabPageCommunicator Page { get; }
        private readonly EquipmentOperationsViewModel _model;

        public EquipmentOperationsWidget(IEquipmentTabPageCommunicator page)
        {
            Page = page;
            // The binding context is assigned before InitializeComponent, so XAML bindings resolve
            // against this model when the view is built.
            this.BindingContext = _model = new EquipmentOperationsViewModel(page: page);

            InitializeComponent();

            // With no options the widget is hidden but still constructed, and the AddRange below
            // adds no children.
            if (_model.Options.Any() == false)
                IsVisible = false;

            this.OptionsLayout.Children.AddRange(_model.Options.Select(opt => new SingleOperationWidget(opt, OnOptionSelected)));
        }

        async private void OnOptionSelected(string option)
        {
            // Runs before the comparison, so even a string that matches no branch keeps the
            // connection alive.
            Page.KeepConnection();
            if (option == _model.DeviceDisassociation)
            {
                DisassociatePopup();
            }
            else if (option == _model.DeviceConfiguration)
            {

                // When no telemetry device is attached, this option does nothing; the view model
                // created inside is not stored.
                if (_model.TelemetryDevice != null)
                {
                    new AssociationProcessViewModel(AssociationProcessViewModel.Mode.DEVICE_ON, _model.TelemetryDevice);
                }
            }
            else if (option == _model.AlarmsConfiguration)
            {

                await App.NavigationService.NavigateModalAsync(new AlarmSettings(_model.Equipment));
            }
            else if (option == _model.MoveEquipment)
            {
                var movementProcess = new MovementProcessViewModel(_model.Equipment);
                movementProcess.Next(null);
            }
            else if (option == _model.DeleteEquipment)
            {
                DeleteEquipmentPopUp();
            }
            else if (option == _model.MultipleHaccpConfigurations)
            {
                await App.NavigationService.NavigateAsync(new HaccpConfigurationRecapPage(_model.Equipment));
            }
            else if (option == _model.ProbesCalibration)
            {
                var process = new CalibrationProcess(_model.TelemetryDevice.Core);
                process.Next();
            }
        }

        /// <summary>
        /// Builds the delete confirmation text and shows it in a popup whose Yes handler runs the
        /// deletion and then leaves the page.
        /// </summary>
        async void DeleteEquipmentPopUp()
        {
            var desc = string.Format(
                            TranslationHelper.Translate("delete_equipment_dialog_description"),
                            _model.Equipment.core.BaseDisplayName);
            // If a device is installed, a notice naming the device code is placed before the base
            // text, separated by a blank line.
            if (_model.Equipment.telemetryDeviceInstallation != null)
            {
                desc =
                    string.Format(TranslationHelper.Translate("generic_delete_equipment_description_disconnection"),
                            _model.Equipment.core.BaseDisplayName,
                            _model.Equipment.telemetryDeviceInstallation.device.code)
                    + "\n \n" + desc;
            }

            await App.NavigationService.PushPopup(new FancyAlertDialog(
                TranslationHelper.Translate("generic_delete_equipment"),
                desc,
                TranslationHelper.Translate("generic_yes").ToInvarianTitleCase(),
                async (_, _) =>
                {
                    // Deletion finishes before the popups close, and any failure closing them is
                    // ignored. After a 200 ms pause the app navigates back one page.
                    await _model.DeleteProcedure();
                    try
                    {
                        await App.NavigationService.PopAllPopup();
                    }
                    catch (Exception) { }

                    await Task.Delay(200);
                    await App.NavigationService.GoBack(1);
                },
                TranslationHelper.Translate("generic_no").ToInvarianTitleCase(),
                async (_, _) => await App.NavigationService.PopPopup(),
                false));
        }

        async void DisassociatePopup()
        {
            // On confirm this dialog is closed first, then the uninstall dialog is pushed and the
            // page switches to tab 1. Exceptions from either step are swallowed, so a failed push
            // leaves no dialog open.
            await App.NavigationService.PushPopup(new FancyAlertDialog(
            TranslationHelper.Translate("generic_disassociate"),
            string.Format(TranslationHelper.Translate("device_uninstall_confirm_message")),
            TranslationHelper.Translate("generic_confirm").ToInvarianTitleCase(),
            async (o, ea) =>
            {
                await App.NavigationService.PopPopup();

                try
                {
                    await App.NavigationService.PushPopup(new UninstallDeviceDialog(_model));
                    Page.GotoTab(1);
                }
                catch (Exception)
                {

                }
            },
            TranslationHelper.Translate("generic_cancel").ToInvarianTitleCase(),
            (o, ea) => App.NavigationService.PopPopup(),
            false));
        }
    }
}

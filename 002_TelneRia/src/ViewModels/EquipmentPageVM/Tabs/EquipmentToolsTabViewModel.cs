/*
 * Builds the list of widgets shown in an equipment's tools tab, awaiting each data load in turn.
 * The order is a stock level widget when the API returns data, and a lock widget when permission
 * allows, the user is not customer-oriented and a lock loads. Two configurable-parameter widgets
 * always follow, then a products widget when permission allows and the planogram has dispensers,
 * and finally the operations widget.
 */
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Pages.AssociationProcess.ProductsConfigurationStep;
using Telneria.Pages.Equipment.Widget;
using Telneria.Pages.Equipment.Widget.EquipmentSettingsSection;
using Telneria.Pages.Equipment.Widget.OperationsWidget;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Services.Permissions;
using Telneria.ViewModels.AssociationProcess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telneria.ViewModels.EquipmentPageVM.Tabs
{
    public class EquipmentToolsTabViewModel : StatedUiElement
    {
        public async Task<List<ContentView>> LoadWidgets(IEquipmentTabPageCommunicator communicator)
        {
            // Returns null rather than a list when there is no equipment. Otherwise the list
            // always holds at least the two parameter widgets and the operations widget.
            if (communicator.GetEquipment() == null)
            {
                return null;
            }

            string equipmentGuid = communicator.GetEquipment().core.guid;
            List<ContentView> widgets = new List<ContentView>();

            // A null stock level skips that widget, so the remaining widgets shift up.
            StockLevel stockLevel = await GetStockLevel(equipmentGuid);

            if (stockLevel != null)
            {
                widgets.Add(new EquipmentStockLevelWidget(equipmentGuid, stockLevel));
            }

            // Both conditions must hold. Even then, the widget is added only if LoadData leaves a
            // non-null EquipmentLock.
            if (PermissionsService.Equipment.HasPermissionToShowLockStatus &&
                !Authenticator.Get().LoggedUser.isCustomerOriented)
            {
                EquipmentLockWidgetViewModel vm = new EquipmentLockWidgetViewModel(communicator.GetEquipment());
                await vm.LoadData();
                if (vm.EquipmentLock != null)
                {
                    widgets.Add(new EquipmentLockWidget(vm));
                }
            }

            // Both parameter widgets get the communicator's disposable and the equipment guid.
            widgets.Add(new ConfigurableParametersWidget(communicator.GetDisposable(), communicator.GetEquipment().core.guid));
            widgets.Add(new ConfigurableAlarmParametersWidget(communicator.GetDisposable(), communicator.GetEquipment().core.guid));

            ProductsWidget productsWidget = await GetEquipmentProducts(communicator.GetEquipment());

            if (productsWidget != null)
            {
                widgets.Add(productsWidget);
            }

            widgets.Add(new EquipmentOperationsWidget(communicator));

            return widgets;
        }

        private async Task<StockLevel> GetStockLevel(string guid)
        {
            var response = await ApiRepository.GetStockLevelData(guid);
            // Only Response is passed back and any error is dropped; the caller then skips the
            // widget when it is null.
            return response.Response;
        }

        private async Task<ProductsWidget> GetEquipmentProducts(Equipment equipment)
        {
            if (!PermissionsService.Equipment.HasPermissionForProducts)
            {
                return null;
            }

            EquipmentCore equipmentCore = equipment.core;
            // An equipment without a device installation passes null as the device.
            TelemetryDeviceCore telemetryDeviceCore = equipment.telemetryDeviceInstallation?.device ?? null;
            ProductsConfigurationViewModel productsConfigurationViewModel =
                new ProductsConfigurationViewModel(null, equipmentCore, telemetryDeviceCore);

            // Recipes are loaded only after the planogram loads, and both must succeed for the
            // widget to appear.
            bool isDataFetched = await productsConfigurationViewModel.LoadPlanogram();
            if (isDataFetched)
            {
                isDataFetched = await productsConfigurationViewModel.LoadRecipes();
            }

            // A planogram with null or empty dispensers yields no widget.
            if (isDataFetched && productsConfigurationViewModel.Planogram.dispensers != null &&
                productsConfigurationViewModel.Planogram.dispensers.Any())
            {
                // The navigation action captures the same view model that the widget displays, so
                // the configuration page works on that instance.
                return new ProductsWidget(productsConfigurationViewModel,
                    () =>
                    {
                        App.NavigationService.NavigateAsync(new ProductsConfigurationStepPage(productsConfigurationViewModel), true);
                    });
            }

            return null;
        }
    }
}

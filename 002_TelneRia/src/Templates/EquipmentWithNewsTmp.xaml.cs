/*
 * Shows one equipment item with its news as a tappable view bound to that item, and adds
 * temperature previews only when the user has permission for temperature data. A tap goes through
 * CommonHelper.ManageDoubleClick and hands only the equipment to the caller's action.
 */
using Telneria.Models.Api.EquipmentModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telneria.Helpers;
using Telneria.Models.Api;

namespace Telneria.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentWithNewsTmp : ContentView
    {
        private readonly EquipmentWithNews equipmentWithNews;
        private readonly Action<Equipment> onClickAction;

        public EquipmentWithNewsTmp(EquipmentWithNews equipmentWithNews, Action<Equipment> onClickAction)
        {
            this.equipmentWithNews = equipmentWithNews;
            this.onClickAction = onClickAction;

            InitializeComponent();
            BindingContext = equipmentWithNews;

            if (Telneria.Services.Permissions.PermissionsService.Equipment.HasPermissionForTemperaturesData)
            {
                BuildTemperatures(equipmentWithNews);
            } 
        }

        private void BuildTemperatures(EquipmentWithNews equipmentWithNews)
        {
            foreach (var diagnostic in equipmentWithNews.equipmentNews.diagnostics)
            {
                // A diagnostic needs both a line-chart representation and a temperature value; any
                // other is skipped.
                if (diagnostic.type.hasLineChartWidgetRepresentation() && diagnostic.HasTemeperatureValue)
                {
                    // Each preview gets the timezone name of the plant's location.
                    DiagnosticsContainer.Children.Add(new TemperaturePreviewTmp(diagnostic, equipmentWithNews.equipment.equipmentInstallation.plant.location.timezoneName));
                }
            }
            // If no diagnostic qualified, the child count is zero and the scroll view is hidden.
            TempsScrollView.IsVisible = DiagnosticsContainer.Children.Count > 0;
        }

        private void ItemTapped(object sender, EventArgs e) 
        {
            CommonHelper.ManageDoubleClick(() => 
            {
                // The callback receives the equipment, not the whole news wrapper.
                onClickAction.Invoke(equipmentWithNews.equipment);
            });
        }
    }
}

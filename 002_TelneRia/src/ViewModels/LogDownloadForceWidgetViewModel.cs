/*
 * Forces a log download on the shared EquipmentLiveViewModel: UpdateFirmware raises its
 * IsIsForceLogUpdateLoading flag, then calls StartFirmwareUpdate(false, true).
 */
using Telneria.Models;

namespace Telneria.ViewModels
{
    public class LogDownloadForceWidgetViewModel : BaseViewModel
    {
        public EquipmentLiveViewModel EquipmentLiveViewModel { get; set; }
        public LogDownloadForceWidgetViewModel(EquipmentLiveViewModel equipmentLiveViewModel)
        {
            this.EquipmentLiveViewModel = equipmentLiveViewModel;
        }

        public void UpdateFirmware()
        {
            EquipmentLiveViewModel.IsIsForceLogUpdateLoading = true;
            EquipmentLiveViewModel.StartFirmwareUpdate(false, true);
        }
    }
}

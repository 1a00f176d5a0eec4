using System.Reactive.Disposables;
using Telneria.Models.Api.DeviceModels;

namespace Telneria.Interfaces
{
    /// <summary>
    /// What the tabs and widgets of an equipment page may ask of the page that holds them.
    /// </summary>
    public interface IEquipmentTabPageCommunicator
    {
        /// <summary>
        /// The equipment the page shows, as last loaded.
        /// </summary>
        Models.Api.EquipmentModels.Equipment GetEquipment();

        /// <summary>
        /// The telemetry device installed on the equipment, or null.
        /// </summary>
        TelemetryDevice GetTelemetryDevice();

        /// <summary>
        /// Disposed when the page goes away: timers and subscriptions of the tabs are added to it.
        /// </summary>
        CompositeDisposable GetDisposable();

        /// <summary>
        /// Loads the equipment again and rebuilds every tab.
        /// </summary>
        void ReloadPage();

        /// <summary>
        /// Selects one of the page's tabs (info, data, device, tools).
        /// </summary>
        void GotoTab(int index);

        /// <summary>
        /// Selects one of the data tab's inner tabs (cloud, live).
        /// </summary>
        void GoToDataTab(int index);

        /// <summary>
        /// Keeps the BLE connection of the live data open while another page is shown.
        /// </summary>
        void KeepConnection();

        /// <summary>
        /// Shows or hides the alarm mark on the device tab.
        /// </summary>
        void SetIotAlarm(bool serviceHasProblem);
    }
}

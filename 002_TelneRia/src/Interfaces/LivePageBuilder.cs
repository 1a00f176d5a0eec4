using Telneria.Models.Api.DeviceModels;

namespace Telneria.Interfaces
{
    /// <summary>
    /// The view of an equipment's live (BLE) data: the view model asks it to draw each section when
    /// the device has answered.
    /// </summary>
    public interface LivePageBuilder
    {
        void clearDiagnostics();

        void RenderTemperatures();

        void RenderSignalPower();

        void RenderDoorStatuses();

        void RenderStatuses();

        void RenderAlarms();

        void RenderUpdateLog(TelemetryDeviceCore device);

        void RenderUpdateFirmware();
    }
}

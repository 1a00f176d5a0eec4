using System.Collections.Generic;
using Telneria.ViewModels.EquipmentPageVM.Haccp;

namespace Telneria.Interfaces
{
    /// <summary>
    /// The view of an equipment's cloud data: the view model asks it to draw each section when the
    /// section's data has arrived.
    /// </summary>
    public interface CloudPageBuilder
    {
        void RenderEquipmentTypeImage();

        void RenderPhotos();

        void RenderSales();

        void RenderSalesByWeeks();

        void RenderSalesIndexes();

        void clearDiagnostics();

        void RenderTemperatures();

        void RenderSignalPower();

        void RenderDoorStatuses();

        void RenderStatuses();

        void RenderAlarms();

        void RenderHACCP(List<HaccpWidgetViewModel> configured, List<HaccpWidgetViewModel> notConfigured);
    }
}

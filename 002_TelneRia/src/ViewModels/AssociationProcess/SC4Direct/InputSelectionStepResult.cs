using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;
using Telneria.Models.Api.EquipmentModels;

namespace Telneria.ViewModels.AssociationProcess.SC4Direct
{
    /// <summary>
    /// The input chosen on the input selection step and, when it is configured already, what it
    /// measures and on which equipment.
    /// </summary>
    public class InputSelectionStepResult
    {
        public DataSource DataSource { get; set; }

        /// <summary>
        /// Equipment the input monitors; null for an input not configured yet.
        /// </summary>
        public Equipment Equipment { get; set; }

        /// <summary>
        /// Model of the peripheral connected to the input; null for an input not configured yet.
        /// </summary>
        public DeviceModel DeviceModel { get; set; }

        /// <summary>
        /// Diagnostic the input feeds; null for an input not configured yet.
        /// </summary>
        public DiagnosticType DiagnosticType { get; set; }

        public bool IsConfigured => Equipment != null;
    }
}

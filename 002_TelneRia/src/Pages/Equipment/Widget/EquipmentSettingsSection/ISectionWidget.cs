using Telneria.Models.Api.EquipmentModels.EquipmentSections;

namespace Telneria.Pages.Equipment.Widget.EquipmentSettingsSection
{
    /// <summary>
    /// The view of one item of a server-driven equipment section; it shows the item again when the section reloads.
    /// </summary>
    public interface ISectionWidget
    {
        void LoadSection(SectionItem item);
    }
}

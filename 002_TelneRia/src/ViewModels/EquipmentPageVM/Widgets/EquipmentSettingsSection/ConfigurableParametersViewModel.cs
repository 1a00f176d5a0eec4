/*
 * Loads the configurable parameters section of one piece of equipment through the generic section
 * base, keyed by a fixed section guid. FetchSection passes on the section's own Content list, not
 * a copy, and returns (false, null) when the base reports no update or no content. HasSetPoint
 * starts false, and nothing in this class changes it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels.EquipmentSections;

namespace Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection
{
    public class ConfigurableParametersViewModel : EquipmentSettingsSectionViewModel<List<SectionItem>>
    {
        private const string ConfigurableParametersGuid = "575e20a1-bb54-4915-ae34-5e2a0b5df0e2";
        public const string SetPointGuid = "cf88efda-29ef-4e64-a503-46e94fec08ac";

        private bool _hasSetPoint;

        public bool HasSetPoint
        {
            get => _hasSetPoint;
            set => SetValue(ref _hasSetPoint, value);
        }

        public ConfigurableParametersViewModel(string equipmentGuid) : base(equipmentGuid, ConfigurableParametersGuid)
        {
            HasSetPoint = false;
        }

        public override async Task<(bool, List<SectionItem>)> FetchSection()
        {
            var (updated, _) = await base.FetchSection();

            if (!updated || SectionContent == null) return (false, null);

            return (true, SectionContent.Content);
        }
    }
}

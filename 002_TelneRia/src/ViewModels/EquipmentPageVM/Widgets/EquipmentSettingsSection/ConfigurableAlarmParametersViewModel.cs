/*
 * Loads the configurable alarm parameters section of one piece of equipment through the generic
 * section base, keyed by a fixed section guid, and reports whether it has any items. FetchSection
 * returns a new list copied from the section content, so a caller can change it without touching
 * SectionContent. HasProperty is kept in step with each result: it is false for a failed fetch and
 * for an empty section.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Annotations;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels.EquipmentSections;

namespace Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection
{
    public class ConfigurableAlarmParametersViewModel : EquipmentSettingsSectionViewModel<List<SectionItem>>
    {
        private const string ConfigurableAlarmParametersGuid = "80ee55d5-dc79-4cf6-ae4d-95fd9003d815";

        private bool _hasProperty;
        public bool HasProperty
        {
            get => _hasProperty;
            set
            {
                _hasProperty = value;
                OnPropertyChanged();
            }
        }

        public ConfigurableAlarmParametersViewModel([NotNull] string equipmentGuid) : base(equipmentGuid,
            ConfigurableAlarmParametersGuid)
        {
        }

        public override async Task<(bool, List<SectionItem>)> FetchSection()
        {
            var (updated, _) = await base.FetchSection();

            if (!updated || SectionContent == null)
            {
                HasProperty = false;
                return (false, null);
            }

            // This is a copy of the content, not the section's own list.
            var filteredContent = new List<SectionItem>();
            filteredContent.AddRange(SectionContent.Content);

            HasProperty = filteredContent.Any();

            return (updated, filteredContent);
        }
    }
}

/*
 * Base for equipment settings section view models. It keeps the equipment and section guids, and
 * FetchSection loads the section through the API and stores it in SectionContent for subclasses.
 * The base returns a success flag with a fresh T; overrides can fill it from SectionContent.
 */
using System.Threading.Tasks;
using Telneria.Interfaces;
using Telneria.Models.Api.EquipmentModels.EquipmentSections;
using Telneria.Services.Data.RestApi;

namespace Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection
{
    public abstract class EquipmentSettingsSectionViewModel<T> : StatedUiElement
        where T : class, new()
    {
        private readonly string _sectionGuid;
        private readonly string _equipmentGuid;
        /// <summary>
        /// Set only by a successful fetch; a failed fetch leaves any earlier content in place.
        /// </summary>
        protected SectionItemListContent SectionContent;

        protected EquipmentSettingsSectionViewModel(string equipmentGuid, string sectionGuid)
        {
            _equipmentGuid = equipmentGuid;
            _sectionGuid = sectionGuid;
        }

        public virtual async Task<(bool isSuccess, T settingsData)> FetchSection()
        {
            var response = await ApiRepository.GetEquipmentSection(_equipmentGuid, _sectionGuid);
            if (response.Error != null)
            {
                // On error, a new empty T is still returned, so callers must check isSuccess.
                return (false, new T());
            }

            SectionContent = response.Response;
            return (true, new T());
        }
    }
}

/*
 * Reuses the equipment detail view model for the tabbed page, forwarding identifier and page
 * unchanged.
 */
using Telneria.Pages.Equipment;

namespace Telneria.ViewModels
{
    public class EquipmentTabbedPageViewModel : EquipmentDetailViewModel
    {
        public EquipmentTabbedPageViewModel(string guid	, EquipmentTabbedPage page): base(guid, page)
        {
        }
    }
}

/*
 * Pairs one location in the productivity list with the sales unit text passed in by
 * ProductivityViewModel.
 */
using Telneria.Models.Api.LocationsModels;

namespace Telneria.ViewModels.Productivity
{
    public class ProductivityListItemViewModel : BaseViewModel
    {
        public ProductivityListItemViewModel(Location loc, string uom)
        {
            Location = loc;
            SalesUnitOfMeasurement = uom;
        }

        public Location Location { get; set; }

        public string SalesUnitOfMeasurement { get; set; }
    }
}

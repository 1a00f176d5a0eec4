/*
 * Shows the equipment for one location in a list bound to a view model built from that location.
 * The view model handles rows appearing and selection, and Refresh asks it to reload.
 */
using Telneria.Interfaces;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Telneria.Models.Api.LocationsModels;

namespace Telneria.Pages.Equipment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentListByLocation : ContentView, IEquipmentListViewModel
    {
        private readonly EquipmentViewModel _equipmentViewModel;
        public EquipmentListByLocation(Location location)
        {
            InitializeComponent();
            BindingContext = _equipmentViewModel = new EquipmentViewModel(location);

            EquipmentListView.ItemAppearing += _equipmentViewModel.OnListItemAppearing;
            // Clearing the selection after handling lets the same row be chosen again and raise
            // ItemSelected.
            EquipmentListView.ItemSelected += (sender, args) => { _equipmentViewModel.OnItemSelected(sender, args, this); EquipmentListView.SelectedItem = null; };
            EquipmentListView.HeightRequest = Application.Current.MainPage.Height;
        }

        public void Refresh()
        {
            // Reloads with the view model's current request id.
            _equipmentViewModel.ReloadList(false, _equipmentViewModel.getRequestId(), false);
        }
    }
}

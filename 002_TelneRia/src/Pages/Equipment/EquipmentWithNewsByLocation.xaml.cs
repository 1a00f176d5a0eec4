/*
 * Shows the equipment for one location, each with its news, as templates stacked in a container.
 * The view model is built from the location and this view, and it hands batches back through
 * OnNotify. Refresh and the retry tap both ask it to reload with news, passing the id from
 * getRequestId.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Telneria.Models.Api;
using Telneria.Interfaces;
using Telneria.Templates;
using Telneria.ViewModels;
using Lottie.Forms;
using System.Drawing;
using Telneria.Helpers;
using Color = Xamarin.Forms.Color;
using Telneria.Models.Api.EquipmentModels;

namespace Telneria.Pages.Equipment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentWithNewsByLocation : ContentView, CustomList<Tuple<ObservableCollection<EquipmentWithNews>, bool>>, IEquipmentListViewModel
    {
        public static int MAX_ELEMENTS_ACCEPTED = 40;
        private readonly EquipmentViewModel _viewModel;
    
        public EquipmentWithNewsByLocation(Telneria.Models.Api.LocationsModels.Location location)
        {
            InitializeComponent();
            // Passing this view lets the view model call back OnNotify and OnItemSelected with it.
            BindingContext = this._viewModel = new EquipmentViewModel(location, this);
        }

        public void OnNotify(Tuple<ObservableCollection<EquipmentWithNews>, bool> o)
        {
            // When Item2 is true, the batch replaces the rows on screen; otherwise it is appended
            // after them.
            if (o.Item2) EquipmentsContainer.Children.Clear();
            foreach (EquipmentWithNews equipmentWithNews in o.Item1)
            {
                EquipmentsContainer.Children.Add(new EquipmentWithNewsTmp(equipmentWithNews, (Models.Api.EquipmentModels.Equipment equipment) => {
                    this._viewModel.OnItemSelected(equipment, this);
                }));
            }
        }

        public void Refresh()
        {
            // Both the data list and the rendered rows are emptied before reloading, so old
            // entries don't mix with new ones.
            this._viewModel.EquipmentList.Clear();
            EquipmentsContainer.Children.Clear();
            this._viewModel.ReloadList(withNews: true, requestId: this._viewModel.getRequestId());
        }

        private void OnRetryTapped(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                await this._viewModel.ReloadList(withNews: true, requestId: this._viewModel.getRequestId());
            });
        }
    }
}

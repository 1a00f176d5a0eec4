/*
 * Shows one equipment item's stock level by binding this view to a view model built from the
 * item's identifier, the stock level and the view itself.
 */
using Telneria.ViewModels.EquipmentPageVM.Widgets;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Telneria.Models.Api;

namespace Telneria.Pages.Equipment.Widget
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentStockLevelWidget : ContentView
    {
        public EquipmentStockLevelWidget(string equipmentGuid, StockLevel stockLevel)
        {
            EquipmentStockLevelViewModel vm;
            this.BindingContext = vm = new EquipmentStockLevelViewModel(equipmentGuid, stockLevel, this);
            InitializeComponent();

            // Runs after InitializeComponent, so the view model's widget setup sees the loaded
            // XAML content.
            vm.CreateWidget();
        }



    }
}

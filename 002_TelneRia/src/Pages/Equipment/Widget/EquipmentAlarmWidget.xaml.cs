/*
 * A Xamarin.Forms view that binds its XAML content to an injected alarms view model.
 */
using Telneria.ViewModels;
using Xamarin.Forms;
namespace Telneria.Pages.Equipment.Widget
{
    public partial class EquipmentAlarmWidget : ContentView
    {
        private readonly AlarmsWidgetViewModel _viewModel;
        public EquipmentAlarmWidget(AlarmsWidgetViewModel viewModel)
        {
            _viewModel = viewModel;
            // Set before InitializeComponent, so the XAML's bindings start out with this view
            // model.
            BindingContext = _viewModel;
            InitializeComponent();
        }
    }
}

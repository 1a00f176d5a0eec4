/*
 * Shows a tab of tool widgets, with its view model as the binding context. Init moves the view
 * model through loading, then error or success, and on success fills the layout with widgets
 * loaded through the communicator.
 */
using System.Collections.Generic;
using DynamicData;
using Telneria.Interfaces;
using Telneria.ViewModels.EquipmentPageVM.Tabs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EquipmentToolsTab : ContentView
    {
        private readonly EquipmentToolsTabViewModel _toolsModel;

        public EquipmentToolsTab()
        {
            BindingContext = _toolsModel = new EquipmentToolsTabViewModel();
            InitializeComponent();
        }

        public async void Init(IEquipmentTabPageCommunicator communicator)
        {
            _toolsModel.SetLoading();

            var tools = await _toolsModel.LoadWidgets(communicator);

            // A null result means the load failed, and the layout keeps its earlier widgets.
            if (tools is null)
            {
                _toolsModel.SetError();
                return;
            }

            _toolsModel.SetSuccess();
            
            // Clearing first stops repeated Init calls from adding the same widgets twice.
            WidgetsLayout.Children.Clear();
            WidgetsLayout.Children.AddRange(tools);
        }
    }
}

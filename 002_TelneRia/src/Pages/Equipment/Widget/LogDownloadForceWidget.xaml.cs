/*
 * View whose XAML binds to the live equipment view model held by the injected widget view model;
 * its update handler calls UpdateFirmware on that widget view model.
 */
using System;
using Telneria.Helpers;
using Telneria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Widget
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogDownloadForceWidget : ContentView
    {
        private LogDownloadForceWidgetViewModel ViewModel { get; set; }
        public LogDownloadForceWidget(LogDownloadForceWidgetViewModel viewModel)
        {
            ViewModel = viewModel;
            // XAML bindings resolve against EquipmentLiveViewModel, not the widget view model
            // itself.
            BindingContext = ViewModel.EquipmentLiveViewModel;
            InitializeComponent();
        }

        private void OnUpdateCommand(object sender, EventArgs e)
        {
            // Sender and event arguments are ignored.
            ViewModel.UpdateFirmware();
        }
    }
}

/*
 * Xamarin.Forms view whose XAML bindings read from the view model passed into its constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telneria.Helpers;
using Telneria.ViewModels;

namespace Telneria.Pages.Equipment.Widget
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirmwareUpdateWidget : ContentView
    {   

        FirmwareUpdateWidgetViewModel ViewModel { get; }
        public FirmwareUpdateWidget(FirmwareUpdateWidgetViewModel viewModel)
        {
            // The same view model is stored and set as binding context before InitializeComponent
            // builds the XAML elements.
            BindingContext = ViewModel = viewModel;
            InitializeComponent();
        }
    }
}

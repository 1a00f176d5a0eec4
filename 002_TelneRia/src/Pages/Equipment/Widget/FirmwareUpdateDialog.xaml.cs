using Telneria.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Widget
{
    /// <summary>
    /// This represents a class which shows the firmware upload or equipment update popup.
    /// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FirmwareUpdateDialog : PopupPage
    {
        /// <summary>
        /// Intialize a instance of 'FirmwareUpdateDialog' class with the given 'viewmodel'.
        /// </summary>
        public FirmwareUpdateDialog(EquipmentLiveViewModel viewModel)
        {
            // The binding context is set before the XAML loads, so the icon, text and progress bar
            // bindings resolve against the view model from the start.
            BindingContext = ViewModel = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Gets a reference to viewmodel.
        /// </summary>
        private EquipmentLiveViewModel ViewModel { get; }

        /// <summary>
        /// Called if the dialog is clicked in the background outside dialog
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the area outside it is tapped.
            return false;
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}

/*
 * Builds its view model with the page itself, and its configure button fetches the device by its
 * guid and, when one comes back, constructs an association view model in DEVICE_ON mode. A flag
 * keeps a second fetch from starting while one is pending.
 */
using Telneria.Services.Data.RestApi;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace Telneria.Pages.InputConfiguration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputConfigurationPage : ContentPage
    {
       

        /// <summary>
        /// True only while a fetch runs, so repeated clicks return early.
        /// </summary>
        private bool _configureButtonClicked = false;


        public Telneria.ViewModels.TelemetryDeviceViewModel _telemetryDeviceViewModel;

        public InputConfigurationPage(Telneria.ViewModels.TelemetryDeviceViewModel telemetryDeviceViewModel)
        {
            _telemetryDeviceViewModel = telemetryDeviceViewModel;
            InitializeComponent();

            BindingContext = new ViewModels.InputConfigurationViewModel(this);
        }

        void OnConfigureButtonClicked(object sender, System.EventArgs e)
        {
            Helpers.CommonHelper.ManageDoubleClick(async () =>
            {
                if (_configureButtonClicked)
                    return;

                _configureButtonClicked = true;

                var response = await ApiRepository.GetDeviceByGuid(_telemetryDeviceViewModel.TelemetryDeviceCore.guid);

                // A null Response means no device came back, so only the flag is cleared.
                if (response.Response != null)
                    new ViewModels.AssociationProcess.AssociationProcessViewModel(ViewModels.AssociationProcess.AssociationProcessViewModel.Mode.DEVICE_ON, response.Response);
                

                _configureButtonClicked = false;

            });

        }

    }
}

/*
 * Hosts the calibration configuration view model and turns page events into calls on it. On
 * appearing it fetches data over Bluetooth LE and maps the outcome to a success or error state.
 * End sends the data and moves on, close asks for confirmation first, and both back paths defer to
 * the model. When an item reports invalid input, the page recomputes whether every calibration
 * entry is valid.
 */
using Bluetooth.exception;
using Telneria.Helpers;
using Telneria.ViewModels.EquipmentPageVM.Calibration;
using Telneria.Templates.ValbeVan;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Telneria.Pages.Equipment.Settings.Calibration
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalibrationConfigurationPage : ContentPage
    {
        private readonly CalibrationConfigurationViewModel _model;

        public CalibrationConfigurationPage(CalibrationConfigurationViewModel calibrationConfigurationViewModel)
        {
            // The same instance is the XAML binding context and the model that every handler
            // calls.
            BindingContext = _model = calibrationConfigurationViewModel;
            InitializeComponent();
            ContentPageHelper.SetFullScreenMode(this, true);
        }
        
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            _model.BleLoading = true;
            _model.SetLoading();
            var result = false;

            try
            {
                // A BleException leaves result false, so SetError runs again after the catch.
                result = await _model.FetchData();
            }
            catch (BleException e)
            {
                _model.SetError();
            }
            
            _model.BleLoading = false;
            if (result) _model.SetSuccess();
            else _model.SetError();
        }

        private async void OnEndTapped(object sender, EventArgs e)
        {
            _model.SetLoading();
            // Next runs only when SendData reports true.
            if (!await _model.SendData()) _model.SetError();
            else await _model.Next();        
        }
        
        private async void OnCloseTapped(object sender, EventArgs e)
            => await (App.NavigationService.PushPopup(new FancyAlertDialog(TranslationHelper.Translate("generic_are_you_sure"),
                TranslationHelper.Translate("generic_sure_to_exit"),
                TranslationHelper.Translate("generic_yes"), new EventHandler(async (_, _) =>
                {
                    await App.NavigationService.PopPopup(true);
                    // Close runs only from the confirmation's yes handler, after its popup is
                    // removed.
                    await _model.Close();
                }),
                TranslationHelper.Translate("generic_no"), new EventHandler(async (_, _) => await App.NavigationService.PopPopup(true)), false), true));
        
        private async void OnBackTapped(object sender, EventArgs e) => await _model.Back();

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default back navigation, leaving navigation to the model's
            // Back, which is not awaited here.
            _model.Back();
            return true;
        }

        private void ProbesCalibrationListItem_OnOnInvalidInserted(object sender, bool e)
        {
            // An empty list makes AllValid true.
            _model.AllValid = _model.CalibrationInfos.All(info => info.ValidOffset);
        }
    }
}

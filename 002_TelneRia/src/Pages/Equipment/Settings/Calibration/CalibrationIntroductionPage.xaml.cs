/*
 * Full-screen page for the calibration introduction that passes start and back taps straight to
 * its view model. Close first asks for confirmation in a translated popup: yes removes the popup
 * and then closes through the view model, while no only removes the popup.
 */
using System;
using Telneria.ViewModels.EquipmentPageVM.Calibration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Settings.Calibration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalibrationIntroductionPage : ContentPage
    {
        private readonly CalibrationIntroductionViewModel _model;

        public CalibrationIntroductionPage(
            CalibrationIntroductionViewModel calibrationIntroductionViewModel)
        {
            // The view model is assigned before InitializeComponent, so bindings built from the
            // XAML find their context already set.
            BindingContext = _model = calibrationIntroductionViewModel;
            InitializeComponent();

            Helpers.ContentPageHelper.SetFullScreenMode(this, true);
        }

        private async void OnStartTapped(object sender, EventArgs args)
        {
            await _model.Next();
        }

        private async void OnCloseTapped(object sender, EventArgs e)
        {
            // In the yes handler the popup is popped before Close runs, so the dialog is gone
            // before the view model closes the flow.
            await App.NavigationService.PushPopup(
                new Templates.ValbeVan.FancyAlertDialog(
                    Helpers.TranslationHelper.Translate("generic_are_you_sure"),
                    Helpers.TranslationHelper.Translate("generic_sure_to_exit"),
                    Helpers.TranslationHelper.Translate("generic_yes"),
                    new EventHandler(async (_, __) => { await App.NavigationService.PopPopup(true); await _model.Close(); }),
                    Helpers.TranslationHelper.Translate("generic_no"),
                    new EventHandler(async (_, __) => { await App.NavigationService.PopPopup(true); }),
                    false),
                true);
        }

        private async void OnBackTapped(object sender, EventArgs e)
        {
            await _model.Back();
        }
    }
}

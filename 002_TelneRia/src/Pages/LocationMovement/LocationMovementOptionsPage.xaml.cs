/*
 * Drives a Xamarin.Forms page whose bindings and actions all go to one movement options view
 * model. Each time the page appears it puts the model in a loading state, asks whether the device
 * is shared with others, waits one second, then either shows the success state or skips.
 * Move-only, move-all and close taps run through CommonHelper.ManageDoubleClick.
 */
using Telneria.Helpers;
using Telneria.ViewModels.LocationMovementProcess;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.LocationMovement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationMovementOptionsPage : ContentPage
    {
        private readonly MovementOptionsViewModel _model;

        public LocationMovementOptionsPage(MovementOptionsViewModel model)
        {
            // The binding context is set before InitializeComponent, so the XAML bindings resolve
            // against the model as the page is built.
            BindingContext = _model = model;

            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            _model.SetLoading();

            _model.ShareDevice = await _model.CheckWhetherShareDeviceWithOthers();

            // Holds the loading state for at least one second after the check returns.
            await Task.Delay(1000);

            if (_model.ShareDevice)
                _model.SetSuccess();
            else
                _model.Skip();
        }

        protected override bool OnBackButtonPressed()
        {
            _model.ExitProcess();
            // Returning true stops the platform's default back navigation, so leaving is handled
            // only by the model's ExitProcess.
            return true;
        }

        #region OnEventHandlers

        private void OnMoveOnlyTapped(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                _model.MoveOnly();
            });
        }

        private void OnMoveAllTapped(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                _model.MoveAll();
            });
        }

        private void OnCloseProcess(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                _model.ExitProcess();
            });
        }

        #endregion OnEventHandlers
    }
}

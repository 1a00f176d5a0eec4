/*
 * Shows the details of one equipment alarm, with the page bound to a view model built from the
 * alarm's GUID. While the page is visible, it listens on the view model's dialog topic and turns
 * each posted message dialog into a one- or two-button alert, then runs the action the user
 * picked. Button handlers pass their work through CommonHelper.ManageDoubleClick and reload,
 * cancel or toggle ignoring through the view model.
 */
using Telneria.Helpers;
using Telneria.Resources;
using Telneria.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.AlarmDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmDetailsPage : ContentPage
    {
        private readonly EquipmentAlarmDetailsViewModel _viewModel;
        public AlarmDetailsPage(string alarmGuid)
        {
            InitializeComponent();
            BindingContext = _viewModel = new EquipmentAlarmDetailsViewModel(alarmGuid);
        }

        protected override void OnDisappearing()
        {
            // Pairs with the subscription in OnAppearing, so ShowDialog is not registered a second
            // time when the page appears again.
            MessagingCenter.Unsubscribe<EquipmentAlarmDetailsViewModel>(this, EquipmentAlarmDetailsViewModel.DialogTopic);
        }

        private async void ShowDialog(EquipmentAlarmDetailsViewModel vm)
        {
            // Nothing is shown when no dialog has been set.
            if (_viewModel.MessageDialog == null)
                return;

            var diag = vm.MessageDialog;

            // With one action, the alert has a single button, and its action runs after the alert
            // is dismissed.
            if (diag.Actions.Count == 1)
            {
                var a = diag.Actions[0];
                await DisplayAlert(diag.Title, diag.Message, a.ActionName);
                a.Action.Invoke();
            }

            // With two actions, the first goes to the accept button (DisplayAlert returns true)
            // and the second to the cancel button. Any other action count shows no alert.
            if (diag.Actions.Count == 2)
            {
                var left = diag.Actions[0];
                var right = diag.Actions[1];
                var passedValidation = await DisplayAlert(diag.Title, diag.Message, left.ActionName, right.ActionName);
                if (passedValidation)
                    left.Action.Invoke();
                else
                    right.Action.Invoke();
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The subscription is made before FetchData, so a dialog posted while data loads still
            // reaches ShowDialog.
            MessagingCenter.Subscribe<EquipmentAlarmDetailsViewModel>(this, EquipmentAlarmDetailsViewModel.DialogTopic, ShowDialog);
            await _viewModel.FetchData();
        }

        private async void OnCloseAlarmClicked(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                // When ManageAlarm returns true, the note is cleared and the details reload.
                // Otherwise the page navigates back.
                if (await _viewModel.ManageAlarm())
                {
                    _viewModel.NoteWorkOrder = "";
                    await _viewModel.FetchData();
                }
                else
                {
                    await App.NavigationService.GoBack(1, true);
                }
            });
        }


        private void OnCancelClicked(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                _viewModel.Cancel();
            });
        }

        private async void OnRetryClicked(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                await _viewModel.FetchData();
            });
        }

        private void onIgnoreAlarmClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(async () =>
            {
                var title = TranslationHelper.Translate("generic_warning");
                var message = TranslationHelper.Translate("alarm_detail_ignore_dialog_message");
                var yes = TranslationHelper.Translate("generic_yes");
                var no = TranslationHelper.Translate("generic_no");

                var passedValidation = await DisplayAlert(title, message, yes, no);
                // The command runs only if the user confirmed and it can still execute once the
                // alert closes.
                if (_viewModel.ToggleIgnoreAlarm.CanExecute(null) && passedValidation)
                {
                    _viewModel.ToggleIgnoreAlarm.Execute(null);
                }
            });
        }
    }
}

/*
 * Builds the lock card: three labels bound to the view model's title, status and reason texts, and
 * a button whose text is set by hand from IsLocked rather than bound. A click either confirms an
 * unlock or offers the reason names in an action sheet to lock. It then calls the view model's
 * Unlock or Lock, whose new EquipmentLock refreshes the bound labels, and finally resets the
 * button text.
 */
using System;
using System.Linq;
using Telneria.Helpers;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.Widget
{
    /// <summary>
    /// The lock card of the tools tab: locked or not and why, and a button to lock (choosing a
    /// reason) or unlock for users who may.
    /// </summary>
    public class EquipmentLockWidget : ContentView
    {
        private readonly EquipmentLockWidgetViewModel _viewModel;

        public EquipmentLockWidget(EquipmentLockWidgetViewModel viewModel)
        {
            BindingContext = _viewModel = viewModel;

            var title = new Label { FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, nameof(EquipmentLockWidgetViewModel.WidgetTitle));
            var status = new Label();
            status.SetBinding(Label.TextProperty, nameof(EquipmentLockWidgetViewModel.StatusText));
            var reason = new Label { FontSize = 12 };
            reason.SetBinding(Label.TextProperty, nameof(EquipmentLockWidgetViewModel.ReasonText));
            // Visibility is read once from CanEdit here and is not bound, so a later change of
            // permission does not show or hide the button.
            ChangeButton = new Button { IsVisible = viewModel.CanEdit };
            ChangeButton.Clicked += OnChangeClicked;
            UpdateButton();

            Content = new Frame
            {
                Margin = new Thickness(10, 5),
                Content = new StackLayout { Children = { title, status, reason, ChangeButton } }
            };
        }

        public Button ChangeButton { get; }

        private async void OnChangeClicked(object sender, EventArgs e)
        {
            var page = Application.Current.MainPage;
            if (_viewModel.IsLocked)
            {
                if (await page.DisplayAlert(TranslationHelper.Translate("equipment_lock_title"),
                        TranslationHelper.Translate("equipment_unlock_confirm"),
                        TranslationHelper.Translate("generic_yes"), TranslationHelper.Translate("generic_no")))
                {
                    await _viewModel.Unlock();
                }
            }
            else
            {
                // The sheet lists names only, so the chosen string is mapped back to a LockReason
                // below; the cancel text, or null when the sheet is dismissed, matches no reason
                // and skips Lock.
                var names = _viewModel.Reasons.Select(r => r.name).ToArray();
                var chosen = await page.DisplayActionSheet(TranslationHelper.Translate("equipment_lock_choose_reason"),
                    TranslationHelper.Translate("generic_cancel"), null, names);
                // When two reasons share a name, the first one in Reasons is used.
                var reason = _viewModel.Reasons.FirstOrDefault(r => r.name == chosen);
                if (reason != null)
                {
                    await _viewModel.Lock(reason);
                }
            }

            // Runs on every path, including a cancelled choice or a refused request, because the
            // bool results of Lock and Unlock are not checked; the text simply follows whatever
            // IsLocked now reports.
            UpdateButton();
        }

        private void UpdateButton()
        {
            ChangeButton.Text = TranslationHelper.Translate(_viewModel.IsLocked ? "equipment_unlock" : "equipment_lock");
        }
    }
}

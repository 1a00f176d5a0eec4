/*
 * Code-behind for a page that offers trial plans: it binds to the view model it is given, reloads
 * the plans whenever it appears, and sends taps into that model's process navigation. A failed
 * trial start shows an error alert. After a successful start the plans are reloaded, and the flow
 * moves on only once the activated-trial count matches the plan count. The back gesture and
 * "later" both open a confirmation popup, whose OK choice moves the process forward.
 */
using System;
using Telneria.Helpers;
using Telneria.Templates.ValbeVan;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Settings.User.SubscriptionsTrial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionTrialPage
    {
        private readonly SubscriptionTrialViewModel _model;
        
        /// <summary>
        ///     Constructor
        /// </summary>
        public SubscriptionTrialPage(SubscriptionTrialViewModel model)
        {
            _model = model;

            // The context is set before InitializeComponent, so the bindings the XAML creates
            // resolve against the model as soon as they exist.
            BindingContext = _model;

            InitializeComponent();

            ContentPageHelper.SetFullScreenMode(this, true);
        }

        protected override void OnAppearing()
        {
            // Plans are requested again on every appearance, not only on the first load.
            _model.GetPlans();
            base.OnAppearing();
        }
        
        /// <summary>
        /// Handles back button pressed gesture
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Alert();
            // Returning true consumes the back press, so the page can only be left through the
            // dialog or the page's buttons.
            return true;
        }

        private void OnLaterClicked(object sender, EventArgs args)
        {
            Alert();
        }

        private void Alert()
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                App.NavigationService.PushPopup(new FancyAlertDialog(
                    TranslationHelper.Translate("generic_warning"),
                    TranslationHelper.Translate("subscription_trial_later_activation"),
                    CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_ok")), (_, __) =>
                    {
                        // Loading is switched on and not cleared in this path, because the process
                        // then moves to its next step.
                        _model.IsLoading = true;
                        App.NavigationService.PopPopup(true);
                        _model.Process.Next(nameof(SubscriptionTrialViewModel), true);
                    }, CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_cancel")), (_, __) =>
                    {
                        App.NavigationService.PopPopup(true);
                    }, false), true);
            });
        }
        
        private async void OnStartTrialTapped(object sender, EventArgs arg)
        {
            _model.IsLoading = true;

            var res = await _model.StartTrial((CoverFlowView.SelectedItem as TrialPlanCardInfo)!);

            if (!res)
            {
                _model.IsLoading = false;
                await DisplayAlert(TranslationHelper.Translate("change_credentials_error_title"),
                    TranslationHelper.Translate("generic_error"),
                    CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_ok")));
                return;
            }

            _model.GetPlans();
            
            // For example, with three plans and three activated trials the process advances; with
            // two activated, loading clears and the page stays open.
            if (_model.PlanInfos.Count == _model.ActivatedTrials)
            {
                await _model.Process.Next(nameof(SubscriptionTrialViewModel), true);
            }
            else
            {
                _model.IsLoading = false;
            }
        }

        private void OnBackTapped(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                _model.Process.Previous(nameof(SubscriptionTrialViewModel));
            });
            
        }

        private void OnCloseTapped(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                _model.Process.CloseProcess();
            });
        }
    }
}

/*
 * Code-behind for a page that shows details of a set of service instances and turns button taps
 * into view-model actions. The constructor builds the view model and binds it before the XAML
 * loads, then switches the page to full screen. Every click handler runs inside
 * CommonHelper.ManageDoubleClick. Dismissal, activation and email resend first show a translated
 * DisplayAlert, and they call the view model only when the user picks the accept or yes button.
 * The remaining handlers act at once or only toggle layout flags on the view model.
 */
using System;
using Telneria.Helpers;
using Telneria.Models.Api.Subscriptions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Settings.User.SubscriptionsDetails;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SubscriptionDetails : ContentPage
{
    public SubscriptionDetails(ServiceInstance[] pi)
    {
        // BindingContext is set before InitializeComponent, so bindings created while the XAML
        // loads already resolve against the view model.
        BindingContext = ViewModel = new SubscriptionDetailsViewModel(pi);
        InitializeComponent();
        ContentPageHelper.SetFullScreenMode(this, true);
    }

    private SubscriptionDetailsViewModel ViewModel
    {
        get;
    }

    private void OnBackButtonPressed(object sender, EventArgs e)
    {
        CommonHelper.ManageDoubleClick(delegate
        {
            App.NavigationService.GoBack();
        });
    }

    /// <summary>
    /// The hardware back button goes through the same double-click guarded handler as the on-screen
    /// one. Returning true marks the press as handled, so Xamarin.Forms does not run its default
    /// pop as well.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        OnBackButtonPressed(null, null);

        return true;
    }

    private void OnDismissSubscriptionButtonClicked(object sender, EventArgs e)
    {
        CommonHelper.ManageDoubleClick(async delegate
        {
            // Only the first service instance is described in the dialog, and an empty collection
            // would make this indexing throw.
            var serviceInstance = ViewModel.ServicesInstance[0];

            // Format slot {0} gets an empty string, so {1} and {2} receive the entity name and the
            // short date of the next billing. Reading .Value needs nextBilling to hold a value.
            if(await DisplayAlert(string.Format(TranslationHelper.Translate("active_subscriptions_for_device"), serviceInstance.entityName),
                string.Format(TranslationHelper.Translate("subscription_dismiss_dialog"), string.Empty, serviceInstance.entityName, serviceInstance.plan.nextBilling.Value.ToShortDateString()),
                CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_accept")), CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_cancel"))))
            {
                await ViewModel.OnDismissSubscriptionButtonClicked();
            }
        });
    }

    private void OnDismissNextSubscriptionButtonClicked(object sender, EventArgs e)
    {
        CommonHelper.ManageDoubleClick(async delegate
        {
            var serviceInstance = ViewModel.ServicesInstance[0];

            // This differs from the dismiss handler above only in the date passed:
            // EndDateOrNextBillingDate, formatted as string.Format renders it. Both confirmations
            // call the same view-model dismissal method.
            if(await DisplayAlert(string.Format(TranslationHelper.Translate("active_subscriptions_for_device"), serviceInstance.entityName),
                string.Format(TranslationHelper.Translate("subscription_dismiss_dialog"), string.Empty, serviceInstance.entityName, serviceInstance.plan.EndDateOrNextBillingDate),
                CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_accept")), CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_cancel"))))
            {
                await ViewModel.OnDismissSubscriptionButtonClicked();
            }
        });
    }

    private void OnActivationButtonClicked(object sender, EventArgs e)
    {
        CommonHelper.ManageDoubleClick(async delegate
        {
            if(await DisplayAlert(TranslationHelper.Translate("generic_are_you_sure_to_proceed"),
                string.Empty,
                CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_yes")), CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_no"))))
            {
                await ViewModel.OnActivationButtonClicked();
            }
        });
    }

    private void OnReviewOrderButtonClicked(object sender, EventArgs e)
    {
        CommonHelper.ManageDoubleClick(async delegate
        {
            // Unlike activation, reviewing the order asks for no confirmation.
            await ViewModel.OnReviewOrderButtonClicked();
        });
    }

    private void OnChangeOptionClickedButton(object sender, EventArgs e)
    {
        CommonHelper.ManageDoubleClick(delegate
        {
            // This only opens the plan picker. The active-subscription variant below also shows
            // the plan options and hides the dismiss layout.
            ViewModel.IsPlanRequestedPickerLayoutVisible = true;
        });
    }

    private void OnReSendEmailButtonClicked(object sender, EventArgs e)
    {
        CommonHelper.ManageDoubleClick(async delegate
        {
            if(await DisplayAlert(TranslationHelper.Translate("generic_are_you_sure_to_proceed"), 
                string.Empty, 
                CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_yes")), CommonHelper.ToInvarianTitleCase(TranslationHelper.Translate("generic_no")))) 
            {
                ViewModel.ResendEmail();
            }
        });
    }

    private void OnChangeActiveSubscriptionClicked(object sender, EventArgs e)
    {
        CommonHelper.ManageDoubleClick(delegate
        {
            ViewModel.IsPlanRequestedPickerLayoutVisible = true;
            ViewModel.IsPlanOptionsLayoutVisible = true;
            ViewModel.IsDismissSubscriptionLayoutVisible = false;
        });
    }

    private void OnCurrentPlanInvoiceIconClicked(object sender, EventArgs e)
    {
        CommonHelper.ManageDoubleClick(delegate
        {
            ViewModel.CurrentPlanInvoiceClicked();
        });
    }

    private void OnNextPlanInvoiceIconClicked(object sender, EventArgs e)
    {
        CommonHelper.ManageDoubleClick(delegate
        {
            ViewModel.NextPlanInvoiceClicked();
        });
    }

    protected override void OnAppearing()
    {
        // This runs every time the page becomes visible, not only on first display, so the layout
        // is rebuilt from the view model's current state.
        ViewModel.ReloadLayout();
    }
}

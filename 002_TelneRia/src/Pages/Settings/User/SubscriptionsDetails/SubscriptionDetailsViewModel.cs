using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Models.Api.Subscriptions;
using Telneria.Services.Permissions;
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.Pages.Settings.User.SubscriptionsDetails
{
    /// <summary>
    /// The subscription of one service instance (a device): its current and next plan, and what
    /// the user may do with it (activate a plan, change it, dismiss it, review the order, have the
    /// order e-mail sent again, open the invoices).
    /// </summary>
    public class SubscriptionDetailsViewModel : SubscriptionsViewModel
    {
        private bool _isPlanRequestedPickerLayoutVisible;
        private bool _isPlanOptionsLayoutVisible;
        private bool _isDismissSubscriptionLayoutVisible;
        private List<PlanOption> _planOptions = new List<PlanOption>();
        private PlanOption _selectedPlanOption;
        private string _info;

        public SubscriptionDetailsViewModel(ServiceInstance[] serviceInstances)
        {
            ServicesInstance = serviceInstances;
            if (serviceInstances != null && serviceInstances.Length > 0)
            {
                _serviceInstanceFilter.productCode = serviceInstances[0].productCode;
            }
            ReloadLayout();
        }

        /// <summary>The instance shown (the first one given).</summary>
        public ServiceInstance Instance => ServicesInstance != null && ServicesInstance.Length > 0 ? ServicesInstance[0] : null;

        public string EntityName => Instance?.entityName;

        public string ProductName => Instance?.productName;

        public string Logo => Instance?.logo;

        public Plan CurrentPlan => Instance?.plan;

        public Plan NextPlan => Instance?.nextPlan;

        public bool HasPlan => Instance?.HasPlan ?? false;

        public bool HasNextPlan => Instance?.HasNextPlan ?? false;

        public string CurrentPlanDescription => Instance?.plan == null
            ? TranslationHelper.Translate("generic_no_plan_activated")
            : Instance.plan.ActivePlanDescription;

        public string CurrentPlanStatus => Instance?.plan?.StatusString ?? string.Empty;

        public string CurrentPlanDate => Instance?.plan?.EndDateOrNextBillingDate ?? string.Empty;

        public string NextPlanDescription => Instance?.nextPlan?.ActivePlanDescription ?? string.Empty;

        public string NextPlanDate => Instance?.nextPlan?.EndDateOrNextBillingDate ?? string.Empty;

        public bool IsCurrentPlanInvoiceVisible => Instance?.plan?.hasInvoice ?? false;

        public bool IsNextPlanInvoiceVisible => Instance?.nextPlan?.hasInvoice ?? false;

        /// <summary>The user's permissions allow changing the subscription.</summary>
        public bool CanEdit => PermissionsService.PermitsEditServiceSubscriptions;

        /// <summary>A plan was ordered and waits for its payment.</summary>
        public bool IsPlanRequested => RequestedPlan != null;

        /// <summary>The order can be reviewed (its cart has an address).</summary>
        public bool IsReviewOrderVisible => CanEdit && RequestedPlan?.manage?.cartUrl != null;

        public bool IsResendEmailVisible => CanEdit && IsPlanRequested;

        /// <summary>The next plan may be dismissed before it starts.</summary>
        public bool IsDismissNextSubscriptionVisible => CanEdit && (NextPlan?.cancelable ?? false);

        /// <summary>The active plan may be changed for another option.</summary>
        public bool IsChangeActiveSubscriptionVisible => CanEdit && (CurrentPlan?.IsActivated ?? false) && PlanOptions.Count > 0;

        /// <summary>The "order e-mail sent" text of the requested plan.</summary>
        public string EmailSentText => RequestedPlan?.manage?.EmailSent ?? string.Empty;

        /// <summary>The plan that waits for its payment, current or next.</summary>
        private Plan RequestedPlan =>
            CurrentPlan != null && CurrentPlan.IsRequested ? CurrentPlan
            : NextPlan != null && NextPlan.IsRequested ? NextPlan
            : null;

        /// <summary>The plan options this instance may take.</summary>
        public List<PlanOption> PlanOptions
        {
            get => _planOptions;
            set => SetValue(ref _planOptions, value);
        }

        public PlanOption SelectedPlanOption
        {
            get => _selectedPlanOption;
            set
            {
                SetValue(ref _selectedPlanOption, value);
                OnPropertyChanged(nameof(CanActivate));
            }
        }

        public bool CanActivate => CanEdit && SelectedPlanOption != null;

        /// <summary>The choice of a plan option is shown.</summary>
        public bool IsPlanRequestedPickerLayoutVisible
        {
            get => _isPlanRequestedPickerLayoutVisible;
            set => SetValue(ref _isPlanRequestedPickerLayoutVisible, value);
        }

        /// <summary>The plan options and the activation button are shown.</summary>
        public bool IsPlanOptionsLayoutVisible
        {
            get => _isPlanOptionsLayoutVisible;
            set => SetValue(ref _isPlanOptionsLayoutVisible, value);
        }

        /// <summary>The button that dismisses the active plan is shown.</summary>
        public bool IsDismissSubscriptionLayoutVisible
        {
            get => _isDismissSubscriptionLayoutVisible;
            set => SetValue(ref _isDismissSubscriptionLayoutVisible, value);
        }

        /// <summary>A message for the user (an e-mail sent, an order to pay); null for none.</summary>
        public string Info
        {
            get => _info;
            set
            {
                SetValue(ref _info, value);
                OnPropertyChanged(nameof(HasInfo));
            }
        }

        public bool HasInfo => !string.IsNullOrEmpty(Info);

        /// <summary>Shows the sections that fit the instance's plans now.</summary>
        public void ReloadLayout()
        {
            var instance = Instance;
            PlanOptions = instance?.planOptions?.Where(o => !(o.trial ?? false) || !instance.HasPlan).ToList()
                          ?? new List<PlanOption>();
            if (SelectedPlanOption == null || !PlanOptions.Contains(SelectedPlanOption))
                SelectedPlanOption = PlanOptions.FirstOrDefault();

            var plan = instance?.plan;
            var hasNoRunningPlan = plan == null || plan.IsExpired || plan.IsCancelled;
            IsPlanOptionsLayoutVisible = CanEdit && hasNoRunningPlan && !IsPlanRequested && PlanOptions.Count > 0;
            IsPlanRequestedPickerLayoutVisible = IsPlanOptionsLayoutVisible && PlanOptions.Count > 1;
            // The dismissal asks the user to confirm with the plan's next billing date.
            IsDismissSubscriptionLayoutVisible = CanEdit && plan != null && plan.cancelable && !plan.IsCancelled && !plan.IsExpired && plan.nextBilling != null;

            OnPropertyChanged(nameof(Instance));
            OnPropertyChanged(nameof(EntityName));
            OnPropertyChanged(nameof(ProductName));
            OnPropertyChanged(nameof(Logo));
            OnPropertyChanged(nameof(CurrentPlan));
            OnPropertyChanged(nameof(NextPlan));
            OnPropertyChanged(nameof(HasPlan));
            OnPropertyChanged(nameof(HasNextPlan));
            OnPropertyChanged(nameof(CurrentPlanDescription));
            OnPropertyChanged(nameof(CurrentPlanStatus));
            OnPropertyChanged(nameof(CurrentPlanDate));
            OnPropertyChanged(nameof(NextPlanDescription));
            OnPropertyChanged(nameof(NextPlanDate));
            OnPropertyChanged(nameof(IsCurrentPlanInvoiceVisible));
            OnPropertyChanged(nameof(IsNextPlanInvoiceVisible));
            OnPropertyChanged(nameof(IsPlanRequested));
            OnPropertyChanged(nameof(IsReviewOrderVisible));
            OnPropertyChanged(nameof(IsResendEmailVisible));
            OnPropertyChanged(nameof(IsDismissNextSubscriptionVisible));
            OnPropertyChanged(nameof(IsChangeActiveSubscriptionVisible));
            OnPropertyChanged(nameof(EmailSentText));
            OnPropertyChanged(nameof(CanActivate));
        }

        /// <summary>Activates the chosen option; a paid one is ordered and its order opens to pay.</summary>
        public async Task OnActivationButtonClicked()
        {
            var instance = Instance;
            if (instance == null || SelectedPlanOption == null)
                return;

            Info = null;
            var response = await ActivateProducts(instance,
                new ActivationOrCancellationRequest(SelectedPlanOption.name, new[] { instance.guid }));
            ReloadLayout();
            if (response == null)
                return;

            var cartUrl = RequestedPlan?.manage?.cartUrl;
            if (cartUrl != null)
            {
                Info = RequestedPlan.manage.EmailSent;
                OpenUrl(cartUrl);
            }
            else
            {
                Info = TranslationHelper.Translate("generic_activated");
            }
        }

        /// <summary>Asks to end the instance's plan (it then ends at its end date).</summary>
        public async Task OnDismissSubscriptionButtonClicked()
        {
            var instance = Instance;
            var plan = instance?.nextPlan != null && instance.nextPlan.cancelable ? instance.nextPlan : instance?.plan;
            if (plan == null)
                return;

            Info = null;
            var response = await CancelProductsSubscription(instance,
                new ActivationOrCancellationRequest(plan.plan, new[] { instance.guid }));
            ReloadLayout();
            if (response != null)
                Info = TranslationHelper.Translate("subscription_cancellation_requested");
        }

        /// <summary>Opens the order of the plan that waits for its payment.</summary>
        public Task OnReviewOrderButtonClicked()
        {
            var url = RequestedPlan?.manage?.cartUrl;
            if (url != null)
                OpenUrl(url);
            return Task.CompletedTask;
        }

        /// <summary>Orders the requested plan again, so its e-mail is sent again.</summary>
        public async void ResendEmail()
        {
            var instance = Instance;
            var plan = RequestedPlan;
            if (instance == null || plan == null)
                return;

            Info = null;
            var response = await ActivateProducts(instance,
                new ActivationOrCancellationRequest(plan.plan, new[] { instance.guid }));
            ReloadLayout();
            if (response != null)
                Info = RequestedPlan?.manage?.EmailSent ?? TranslationHelper.Translate("subscriptions_email_sent");
        }

        public void CurrentPlanInvoiceClicked()
        {
            var url = CurrentPlan?.manage?.invoiceUrl;
            if (url != null)
                OpenUrl(url);
        }

        public void NextPlanInvoiceClicked()
        {
            var url = NextPlan?.manage?.invoiceUrl;
            if (url != null)
                OpenUrl(url);
        }

        private static void OpenUrl(string url)
        {
            Device.OpenUri(new Uri(url));
        }
    }
}

/*
 * Shows the subscription of a telemetry device as a card. The view model wraps one ServiceInstance
 * and reads every displayed value from it each time a getter runs. The widget binds four labels to
 * those getters. Nothing here copies the data, so the card shows whatever the ServiceInstance
 * holds when each binding reads it.
 */
using Telneria.Models.Api.Subscriptions;
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.Widget
{
    /// <summary>
    /// The state of the subscription that covers a telemetry device: product, plan, status and
    /// whether something needs attention (overdue, expired, requested).
    /// </summary>
    public class SubscriptionStatusWidgetViewModel : BaseViewModel
    {
        public SubscriptionStatusWidgetViewModel(ServiceInstance serviceInstance)
        {
            ServiceInstance = serviceInstance;
        }

        public ServiceInstance ServiceInstance { get; }

        public string WidgetTitle => Helpers.TranslationHelper.Translate("generic_subscription").ToUpper();

        public string ProductName => ServiceInstance.productName;

        public string PlanDescription => ServiceInstance.ShortPlanDescriptionDisplay;

        /// <summary>
        /// Without a plan the status label gets an empty string instead of PlanStatusString.
        /// </summary>
        public string PlanStatus => ServiceInstance.HasPlan ? ServiceInstance.PlanStatusString : string.Empty;

        public Color PlanStatusColor => ServiceInstance.PlanStatusColor;

        public bool HasProblem => ServiceInstance.HasProblem;
    }

    /// <summary>
    /// The card of a SubscriptionStatusWidgetViewModel.
    /// </summary>
    public class SubscriptionStatusWidget : ContentView
    {
        public SubscriptionStatusWidget(SubscriptionStatusWidgetViewModel viewModel)
        {
            BindingContext = ViewModel = viewModel;

            var title = new Label { FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, nameof(SubscriptionStatusWidgetViewModel.WidgetTitle));
            var product = new Label();
            product.SetBinding(Label.TextProperty, nameof(SubscriptionStatusWidgetViewModel.ProductName));
            var plan = new Label();
            plan.SetBinding(Label.TextProperty, nameof(SubscriptionStatusWidgetViewModel.PlanDescription));
            var status = new Label { FontAttributes = FontAttributes.Bold };
            status.SetBinding(Label.TextProperty, nameof(SubscriptionStatusWidgetViewModel.PlanStatus));
            // The status text and its colour both come from the same instance, so they describe
            // the same state.
            status.SetBinding(Label.TextColorProperty, nameof(SubscriptionStatusWidgetViewModel.PlanStatusColor));

            // The red border is read once from HasProblem when the card is built and is not bound,
            // so a later change doesn't redraw it. With no problem the border is transparent.
            Content = new Frame
            {
                Margin = new Thickness(10, 5),
                BorderColor = viewModel.HasProblem ? Color.Red : Color.Transparent,
                Content = new StackLayout { Children = { title, product, plan, status } }
            };
        }

        public SubscriptionStatusWidgetViewModel ViewModel { get; }
    }
}

/*
 * Represents one subscribed product instance, such as a device, with its current plan, its next
 * plan and the plan options on offer, and derives the status texts, colours and flags that a
 * subscription list shows. Several derived members check plan for null and fall back on fixed
 * values. PlanPriceDisplay and PlanDescriptionDisplay read plan directly, and
 * ShortPlanDescriptionDisplay reaches PlanDescriptionDisplay only after its own null check. Texts
 * come from Plan.StatusString and TranslationHelper.
 */
using System;
using Telneria.Helpers;
using Xamarin.Forms;

namespace Telneria.Models.Api.Subscriptions
{
    [System.Runtime.Serialization.DataContract]
    public class ServiceInstance
    {

        public enum TypeName
        {
            DEVICE
        }

        public ServiceInstance(string guid, string entityName, TypeName? entityType, string logo, Plan nextPlan, Plan plan, PlanOption[] planOptions, string productCode, string productName)
        {
            this.guid = guid;
            this.entityName = entityName;
            this.entityType = entityType;
            this.logo = logo;
            this.nextPlan = nextPlan;
            this.plan = plan;
            this.planOptions = planOptions;
            this.productCode = productCode;
            this.productName = productName;
        }
        [System.Runtime.Serialization.DataMember]
        public string guid { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string entityName { set; get; }
        [System.Runtime.Serialization.DataMember]
        public TypeName? entityType { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string logo { set; get; }
        [System.Runtime.Serialization.DataMember]
        public Plan nextPlan { set; get; }
        [System.Runtime.Serialization.DataMember]
        public Plan plan { set; get; }
        [System.Runtime.Serialization.DataMember]
        public PlanOption[] planOptions { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string productCode { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string productName { set; get; }

        public bool HasPlan => plan != null;
        public bool HasNextPlan => nextPlan != null;
        /// <summary>
        /// Shows a translated no-plan text when plan is null, so PlanDescriptionDisplay runs only
        /// with a plan present.
        /// </summary>
        public string ShortPlanDescriptionDisplay => plan == null ? TranslationHelper.Translate("generic_no_plan_activated") : PlanDescriptionDisplay;
        /// <summary>
        /// A missing or expired plan gives red, an active or cancelled one dark green, and every
        /// other status dark orange.
        /// </summary>
        public Color PlanStatusColor => (plan == null || plan.status == Plan.Status.EXPIRED) ? Color.Red : (plan != null && (plan.status == Plan.Status.ACTIVE || plan.status == Plan.Status.CANCELLED)) ? Color.DarkGreen : Color.DarkOrange;
        /// <summary>
        /// Differs from plan.StatusString for cancelled plans: here they always read Active,
        /// whatever their end date, while Plan looks at the end date first.
        /// </summary>
        public string PlanStatusString
        {
            get
            {
                if (plan == null)
                    return string.Empty;
                else if (plan.status == Plan.Status.CANCELLED)
                    return Plan.Status.ACTIVE.ToString().Substring(0, 1) + Plan.Status.ACTIVE.ToString().ToLower().Substring(1);
                else
                    return plan.StatusString;
            }
        }
        /// <summary>
        /// False only when the plan is active, or when it is inactive but a next plan exists and is
        /// active; a missing plan, or an inactive plan without an active next plan, gives true.
        /// </summary>
        public bool HasProblem
        {
            get
            {
                if (plan != null)
                {
                    if (plan.IsActivated || nextPlan != null)
                        return !plan.IsActivated && nextPlan != null && !nextPlan.IsActivated;
                }
                return true;

            }
        }

        /// <summary>
        /// A null entityType never equals DEVICE, so it gives false.
        /// </summary>
        public bool IsDeviceType => TypeName.DEVICE.Equals(entityType);

        /// <summary>
        /// Returns a colour name or hex string for the frame: White for a plan that is not overdue,
        /// expired or requested, and the other value otherwise, including when there is no plan.
        /// </summary>
        public string FrameColor
        {
            get
            {
                if (HasPlan && (!plan.IsOverdue && !plan.IsExpired && !plan.IsRequested))
                    return "White";
                else
                    return "#fffafa";
            }
        }

        /// <summary>
        /// Prefers the next billing's discounted display and uses the last billing's when there is
        /// no next billing.
        /// </summary>
        public string PlanPriceDisplay => plan.billingNext == null ? plan.billingLast.priceDiscountedDisplay : plan.billingNext.priceDiscountedDisplay;

        public string PlanDescriptionDisplay
        {
            get
            {
                // Active and cancelled plans get the detailed text; requested, processing and
                // overdue plans each get their own translated sentence, and every other status,
                // such as expired, expiring or trial, gets the expired one.
                if (Plan.Status.ACTIVE.Equals(plan.status) || Plan.Status.CANCELLED.Equals(plan.status))
                {
                    // A trial plan returns only the one-month trial line, with no price or dates.
                    if (plan.IsTrial)
                        return $"1 {TranslationHelper.Translate("generic_month").ToUpper()} {TranslationHelper.Translate("generic_trial").ToUpper()}";

                    // Joins the translated plan word, PlanPriceDisplay, the lower-cased interval
                    // name and a translated renewed word.
                    var message = TranslationHelper.Translate("generic_plan") + ": " + PlanPriceDisplay + " " + plan.planDefinition.interval.ToString().ToLower() + " " + TranslationHelper.Translate("generic_renewed").ToLower();
                    // The second line is chosen in order: a cancelled plan with an active next
                    // plan shows that plan's subscription date as the next billing, a plan without
                    // an end date shows its own next billing date, and any other shows its
                    // expiration date.
                    if (Plan.Status.CANCELLED.Equals(plan.status) && nextPlan != null && Plan.Status.ACTIVE.Equals(nextPlan.status))
                        message += "\n" + TranslationHelper.Translate("generic_next_billing_date") + ": " + nextPlan.subscriptionDate.ToShortDateString();
                    else if (plan.endDate == null)
                        message += "\n" + TranslationHelper.Translate("generic_next_billing_date") + ": " + plan.nextBilling.Value.ToShortDateString();
                    else
                        message += "\n" + TranslationHelper.Translate("generic_expiration_date") + ": " + plan.endDate.Value.ToShortDateString();

                    return message;
                }
                else if (Plan.Status.REQUESTED.Equals(plan.status))
                    return TranslationHelper.Translate("generic_no_plan_activated");

                else if (Plan.Status.PROCESSING.Equals(plan.status))
                    return TranslationHelper.Translate("generic_we_are_processing_your_payment");
                else if (Plan.Status.OVERDUE.Equals(plan.status))
                    return TranslationHelper.Translate("generic_plan_payment_is_overdue");
                else
                    return TranslationHelper.Translate("generic_the_plan_has_expired");
            }
        }
    }
}

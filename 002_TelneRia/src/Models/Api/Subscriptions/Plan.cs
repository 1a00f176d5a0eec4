/*
 * Models a subscription plan and derives from its status, dates and definition the texts, flags
 * and colours that a view shows. The constructor and the serialized properties hold raw data.
 * Every derived member recomputes on each read, so a change to status or a date shows up in all of
 * them at once. StatusString feeds ActivePlanDescription, and both reach planDefinition through
 * IsTrial.
 */
using System;
using Telneria.Helpers;
using Xamarin.Forms;
using Bluetooth.utils;

namespace Telneria.Models.Api.Subscriptions
{
    [System.Runtime.Serialization.DataContract]
    public class Plan
    {

        public enum PaymentMethod
        {
            PAID, PREPAID, BUNDLE, NONE
        }
        /// <summary>
        /// Values follow declaration order from 0, so reordering members changes the number that
        /// belongs to each status.
        /// </summary>
        public enum Status
        {
            ACTIVE, // 0
            PROCESSING, // 1
            REQUESTED, // 2
            OVERDUE, // 3
            CANCELLED, // 4
            EXPIRED, // 5
            EXPIRING, // 6
            TRIAL, // 7
        }

        public Plan(Billing billingLast, Billing billingNext, bool cancelable, DateTime? dueDate, DateTime? endDate, DateTime? lastBilling, PlanManager manage, DateTime? maxDueDate, DateTime? nextBilling, PaymentMethod paymentMethod, string plan, PlanOption planDefinition, Status status, string statusMessage, DateTime subscriptionDate)
        {
            this.billingLast = billingLast;
            this.billingNext = billingNext;
            this.cancelable = cancelable;
            this.dueDate = dueDate;
            this.endDate = endDate;
            this.lastBilling = lastBilling;
            this.manage = manage;
            this.maxDueDate = maxDueDate;
            this.nextBilling = nextBilling;
            this.paymentMethod = paymentMethod;
            this.plan = plan;
            this.planDefinition = planDefinition;
            this.status = status;
            this.statusMessage = statusMessage;
            this.subscriptionDate = subscriptionDate;
        }
        [System.Runtime.Serialization.DataMember]
        public Billing billingLast { set; get; }
        [System.Runtime.Serialization.DataMember]
        public Billing billingNext { set; get; }
        [System.Runtime.Serialization.DataMember]
        public bool cancelable { set; get; }
        [System.Runtime.Serialization.DataMember]
        public DateTime? dueDate { set; get; }
        [System.Runtime.Serialization.DataMember]
        public DateTime? endDate { set; get; }
        [System.Runtime.Serialization.DataMember]
        public DateTime? lastBilling { set; get; }
        [System.Runtime.Serialization.DataMember]
        public PlanManager manage { set; get; }
        [System.Runtime.Serialization.DataMember]
        public DateTime? maxDueDate { set; get; }
        [System.Runtime.Serialization.DataMember]
        public DateTime? nextBilling { set; get; }
        [System.Runtime.Serialization.DataMember]
        public PaymentMethod paymentMethod { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string plan { set; get; }
        [System.Runtime.Serialization.DataMember]
        public PlanOption planDefinition { set; get; }
        [System.Runtime.Serialization.DataMember]
        public Status status { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string statusMessage { set; get; }
        [System.Runtime.Serialization.DataMember]
        public DateTime subscriptionDate { set; get; }

        /// <summary>
        /// Each Is flag tests for one exact status; Equals on an enum compares values, so this
        /// matches status == Status.ACTIVE.
        /// </summary>
        public bool IsActivated => Status.ACTIVE.Equals(status);
        public bool IsProcessing => Status.PROCESSING.Equals(status);
        public bool IsRequested => Status.REQUESTED.Equals(status);
        public bool IsOverdue => Status.OVERDUE.Equals(status);
        public bool IsCancelled => Status.CANCELLED.Equals(status);
        public bool IsExpired => Status.EXPIRED.Equals(status);
        /// <summary>
        /// Trial comes from the plan definition, not from status TRIAL, and a null trial flag
        /// counts as false.
        /// </summary>
        public bool IsTrial => (planDefinition.trial ?? false);

        /// <summary>
        /// Prefers endDate over nextBilling and returns an empty string when neither is set; output
        /// follows the current culture's short date pattern.
        /// </summary>
        public string EndDateOrNextBillingDate
        {
            get
            {
                if (endDate == null)
                {
                    if (nextBilling == null)
                        return string.Empty;

                    return ((DateTime)nextBilling).ToShortDateString();
                }
                return ((DateTime)endDate).ToShortDateString();
            }
        }

        /// <summary>
        /// Drops the time of day before the date goes to DateUtils.FormatDate.
        /// </summary>
        public string LastBillingOnlyDate
        {
            get
            {
                if (lastBilling == null)
                    return string.Empty;

                return DateUtils.FormatDate(lastBilling.Value.Date);
            }
        }

        /// <summary>
        /// Turns a status into a capitalised word by keeping the first letter and lower-casing the
        /// rest, so OVERDUE becomes Overdue.
        /// </summary>
        public string StatusString
        {
            get
            {
                // A cancelled plan whose end moment lies after midnight of its subscription day is
                // shown as Active; endDate keeps its time while subscriptionDate is cut to the
                // date.
                if (status.Equals(Status.CANCELLED) && endDate.Value > subscriptionDate.Date)
                    return Status.ACTIVE.ToString().Substring(0, 1) + Status.ACTIVE.ToString().ToLower().Substring(1);

                if (status.Equals(Status.REQUESTED))
                    return TranslationHelper.Translate("generic_not_activated_yet");

                // An active plan whose definition is a trial reads Trial even though its status is
                // ACTIVE.
                if (IsActivated && IsTrial)
                    return Status.TRIAL.ToString().Substring(0, 1) + Status.TRIAL.ToString().ToLower().Substring(1);

                return status.ToString().Substring(0, 1) + status.ToString().ToLower().Substring(1);
            }
        }

        /// <summary>
        /// Builds multi-line text: the status word, then a trial line or a plan interval line, then
        /// the begin, expiration and next billing dates, each added only when its condition holds.
        /// </summary>
        public string ActivePlanDescription
        {
            get
            {
                string statusDescription = string.Empty;

                statusDescription += StatusString + "\n";

                if (IsTrial)
                {
                    statusDescription += $"1 {TranslationHelper.Translate("generic_month").ToUpper()} {TranslationHelper.Translate("generic_trial").ToUpper()}";
                }
                else
                {
                    // Puts the interval enum name, lower-cased (MONTHLY becomes monthly), between
                    // two translated words.
                    statusDescription += TranslationHelper.Translate("generic_plan") + " "
                                         + planDefinition.interval.ToString().ToLower() + " "
                                         + TranslationHelper.Translate("generic_renewed").ToLower();
                }

                // The begin date is left out only when an end date exists and is not later than
                // the subscription day.
                if (!endDate.HasValue || endDate.Value > subscriptionDate.Date)
                {
                    statusDescription += "\n" + TranslationHelper.Translate("generic_begin_date") + ": " + subscriptionDate.ToShortDateString();
                }

                if (endDate.HasValue)
                {
                    statusDescription += "\n" + TranslationHelper.Translate("generic_expiration_date") + ": " + endDate.Value.ToShortDateString();
                }

                if (nextBilling.HasValue)
                {
                    statusDescription += "\n" + TranslationHelper.Translate("generic_next_billing_date") + ": " + nextBilling.Value.ToShortDateString();
                }

                return statusDescription;
            }
        }

        /// <summary>
        /// Needs both an end date and one of four statuses, so requested, processing, expiring and
        /// trial plans never show it.
        /// </summary>
        public bool ShowExpirationDate => endDate != null && (status == Status.CANCELLED || status == Status.EXPIRED || status == Status.ACTIVE || status == Status.OVERDUE);
        public string ExpirationDate
        {
            get
            {
                if (endDate == null)
                    return null;
                return DateUtils.FormatDate(endDate.Value);
            }
        }
        /// <summary>
        /// Checks run in order: expired first, then requested or processing, then overdue or
        /// cancelled; all other statuses, including active, expiring and trial, fall through to the
        /// last colour.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                if (status == Status.EXPIRED)
                    return Color.FromHex("#D32F2F");

                if (status == Status.REQUESTED || status == Status.PROCESSING)
                    return Color.FromHex("#0288D1");

                if (status == Status.OVERDUE || status == Status.CANCELLED)
                    return Color.FromHex("#FF9800");

                return Color.FromHex("#388E3C");
            }
        }

        /// <summary>
        /// True only when a manager object exists and its invoice URL is not null; an empty URL
        /// still counts.
        /// </summary>
        public bool hasInvoice => (manage != null && manage.invoiceUrl != null);

        /// <summary>
        /// Compares calendar dates only: an endDate at 23:00 and a time at 08:00 on the same day
        /// give true. A missing value on either side gives false.
        /// </summary>
        public bool ExpiresIn(DateTime? time)
        {
            if (endDate != null && time != null)
            {
                return endDate.Value.Date <= time.Value.Date;
            }

            return false;
        }

        /// <summary>
        /// The nullable argument is boxed for Equals, so null never matches, and a set value
        /// matches only the same status.
        /// </summary>
        internal bool HasStatus(Status? status)
        {
            return this.status.Equals(status);
        }
    }


}

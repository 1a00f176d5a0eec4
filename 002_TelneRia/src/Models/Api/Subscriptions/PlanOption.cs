/*
 * Describes one plan that can be bought: code, name, title, renewal interval, trial flag, and
 * prices with matching display strings. Description and IntervalString build user-facing text from
 * these through TranslationHelper, and Description calls IntervalString for options that are not
 * trials. Plan and ServiceInstance read interval and trial from the planDefinition they hold.
 */
using System;
using Telneria.Helpers;

namespace Telneria.Models.Api.Subscriptions
{
    [System.Runtime.Serialization.DataContract]
    public class PlanOption
    {

        /// <summary>
        /// ONE_TIME has no case in IntervalString, so it gets no interval word.
        /// </summary>
        public enum Interval
        {
            YEARLY, MONTHLY, QUARTERLY, ONE_TIME
        }

        public PlanOption(string code, string currency, string description, double? discount, string discountDisplay, DateTime? endsOn, Interval interval, string name, double? price, double? priceDiscounted, string priceDiscountedDisplay, double? discountPercentage, string discountPercentageDisplay, string priceDisplay, string priceShown, string title, bool? trial)
        {
            this.code = code;
            this.currency = currency;
            this.description = description;
            this.discount = discount;
            this.discountDisplay = discountDisplay;
            this.endsOn = endsOn;
            this.interval = interval;
            this.name = name;
            this.price = price;
            this.priceDiscounted = priceDiscounted;
            this.priceDiscountedDisplay = priceDiscountedDisplay;
            this.discountPercentage = discountPercentage;
            this.discountPercentageDisplay = discountPercentageDisplay;
            this.priceDisplay = priceDisplay;
            this.priceShown = priceShown;
            this.title = title;
            this.trial = trial;
        }

        /// <summary>
        /// Leaves every property at its default: null for references and nullables, and YEARLY, the
        /// first member, for interval.
        /// </summary>
        public PlanOption()
        {
        }

        [System.Runtime.Serialization.DataMember]
        public string code { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string currency { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string description { set; get; }
        [System.Runtime.Serialization.DataMember]
        public double? discount { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string discountDisplay { set; get; }
        [System.Runtime.Serialization.DataMember]
        public DateTime? endsOn { set; get; }
        [System.Runtime.Serialization.DataMember]
        public Interval interval { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string name { set; get; }
        [System.Runtime.Serialization.DataMember]
        public double? price { set; get; }
        [System.Runtime.Serialization.DataMember]
        public double? priceDiscounted { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string priceDiscountedDisplay { set; get; }
        [System.Runtime.Serialization.DataMember]
        public double? discountPercentage { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string discountPercentageDisplay { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string priceDisplay { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string priceShown { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string title { set; get; }
        [System.Runtime.Serialization.DataMember]
        public bool? trial { set; get; }

        /// <summary>
        /// Chooses between two fixed shapes of text, one for trial options and one for priced
        /// options.
        /// </summary>
        public string Description
        {
            get
            {
                // A null trial flag counts as not a trial; a trial option ignores all prices and
                // shows a one-month trial text made of two translated, upper-cased words.
                if (trial ?? false)
                    return $"1 {TranslationHelper.Translate("generic_month").ToUpper()} {TranslationHelper.Translate("generic_trial").ToUpper()}";

                // Other options show the discounted price display, a space, and then in
                // parentheses the translated renewal pattern filled with IntervalString through
                // string.Format; for ONE_TIME that filler is empty.
                return priceDiscountedDisplay + " " + $"({string.Format(TranslationHelper.Translate("parametrized_subscriptions_period_renewed"), IntervalString)})";
            }
        }

        /// <summary>
        /// Maps the interval to a translated, lower-cased word with a fixed key for each case, so a
        /// new Interval member needs its own case here to get a word.
        /// </summary>
        public string IntervalString
        {
            get
            {
                switch (interval)
                {
                    case Interval.YEARLY:
                        return TranslationHelper.Translate("subscription_yearly").ToLower();
                    case Interval.MONTHLY:
                        return TranslationHelper.Translate("subscription_monthly").ToLower();
                    case Interval.QUARTERLY:
                        return TranslationHelper.Translate("subscription_quarterly").ToLower();
                    default:
                        return string.Empty;
                }
            }
        }
    }

}

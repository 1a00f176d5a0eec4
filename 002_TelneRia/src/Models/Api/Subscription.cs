/*
 * Holds a subscription received from the API. It also exposes display properties that combine its
 * product counters and dates with translated labels, so views can bind to ready-made text,
 * visibility flags and a frame colour.
 */
using Telneria.Helpers;
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class Subscription
    {
        public Subscription(string longDescription, string entityTypeName, string name, string logo, string nextBillingDate, int numberOfExpiredProducts, int numberOfNewProducts, int numberOfTrialProducts, int numberOfValidProducts, string productCode, string productName, string shortDescription)
        {
            this.longDescription = longDescription;
            this.entityTypeName = entityTypeName;
            this.name = name;
            this.logo = logo;
            this.nextBillingDate = nextBillingDate;
            this.numberOfExpiredProducts = numberOfExpiredProducts;
            this.numberOfNewProducts = numberOfNewProducts;
            this.numberOfTrialProducts = numberOfTrialProducts;
            this.numberOfValidProducts = numberOfValidProducts;
            this.productCode = productCode;
            this.productName = productName;
            this.shortDescription = shortDescription;
        }

        [DataMember]
        public string longDescription { get; set; }

        [DataMember]
        public string entityTypeName { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string logo { get; set; }

        [DataMember]
        public string nextBillingDate { get; set; }

        [DataMember]
        public int numberOfExpiredProducts { get; set; }

        [DataMember]
        public int numberOfNewProducts { get; set; }

        [DataMember]
        public int numberOfTrialProducts { get; set; }

        [DataMember]
        public int numberOfValidProducts { get; set; }

        [DataMember]
        public string productCode { get; set; }

        [DataMember]
        public string productName { get; set; }

        [DataMember]
        public string shortDescription { get; set; }

        /// <summary>
        /// True when the billing date is not null or empty. It guards NextBillingDateDisplay, which
        /// would otherwise render a label followed by an empty value.
        /// </summary>
        public bool HasNextBillingDate
        {
            get { return !string.IsNullOrEmpty(this.nextBillingDate); }
        }
        public string NextBillingDateDisplay
        {
            // Joins the translated label and the raw date string with ": ". The date is not
            // reformatted.
            get { return TranslationHelper.Translate("generic_next_billing_date") + ": " + this.nextBillingDate; }
        }

        public bool HasShortDescription
        {
            get { return !string.IsNullOrEmpty(this.shortDescription); }
        }

        /// <summary>
        /// The count followed by the translated word. For example, 2 expired gives "2 " plus the
        /// translation of "generic_expired".
        /// </summary>
        public string ExpiredProductsText { get { return $"{numberOfExpiredProducts} {TranslationHelper.Translate("generic_expired")}"; } }

        public bool HasExpiredProducts { get { return numberOfExpiredProducts > 0; } }

        public string ActivatedProductsText { get { return $"{numberOfValidProducts} {TranslationHelper.Translate("generic_active")}"; } }

        public bool HasActivatedProducts { get { return numberOfValidProducts > 0; } }

        public string TrialProductsText { get { return $"{numberOfTrialProducts} {TranslationHelper.Translate("generic_in_trial")}"; } }

        public bool HasTrialProducts { get { return numberOfTrialProducts > 0; } }

        /// <summary>
        /// The total counts only valid and expired products; trial and new products are left out.
        /// With 3 valid and 2 expired this gives "5 &lt;products&gt; (3 &lt;active&gt;, 2
        /// &lt;expired&gt;)".
        /// </summary>
        public string ProductsRecapDisplay
        { get { return $"{numberOfValidProducts + numberOfExpiredProducts} {TranslationHelper.Translate("generic_products")} ({numberOfValidProducts} {TranslationHelper.Translate("generic_active")}, {numberOfExpiredProducts} {TranslationHelper.Translate("generic_expired")})"; } }

        /// <summary>
        /// Any expired product switches the frame to a pale tint ("#fffafa"); otherwise the frame
        /// is "White".
        /// </summary>
        public string FrameColor { get { return HasExpiredProducts ? "#fffafa" : "White"; } }
    }
}

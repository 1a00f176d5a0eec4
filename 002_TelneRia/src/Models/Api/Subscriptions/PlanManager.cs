/*
 * Carries the links and text for managing a subscription: cart identifiers and URL, an invoice
 * URL, and a manage text and URL. Plan reads invoiceUrl from here to decide whether an invoice
 * exists.
 */
using Telneria.Helpers;

namespace Telneria.Models.Api.Subscriptions
{
    [System.Runtime.Serialization.DataContract]
    public class PlanManager
    {

        public PlanManager(string cartId, string cartType, string cartUrl, string invoiceUrl, string manageText, string manageUrl)
        {
            this.cartId = cartId;
            this.cartType = cartType;
            this.cartUrl = cartUrl;
            this.invoiceUrl = invoiceUrl;
            this.manageText = manageText;
            this.manageUrl = manageUrl;
        }
        [System.Runtime.Serialization.DataMember]
        public string cartId { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string cartType { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string cartUrl { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string invoiceUrl { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string manageText { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string manageUrl { set; get; }

        /// <summary>
        /// Uses manageText when it is non-empty and otherwise a translated default message; null
        /// and empty are treated the same.
        /// </summary>
        public string EmailSent => !string.IsNullOrEmpty(manageText) ? manageText : TranslationHelper.Translate("subscriptions_email_sent");

    }
}

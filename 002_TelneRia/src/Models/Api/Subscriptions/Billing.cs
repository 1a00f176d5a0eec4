/*
 * Describes one billing amount. Each numeric value (price, discount, discounted price, discount
 * percentage) is paired with a ready-made display string, and the currency and billing date are
 * kept with them. Nothing is computed here: the display strings are stored as supplied, not
 * formatted from the numbers, so they match only when the source sends matching values.
 */
using System;

namespace Telneria.Models.Api.Subscriptions
{
    [System.Runtime.Serialization.DataContract]
    public class Billing
    {
        
        /// <summary>
        /// Copies every argument as given and keeps nulls, so any nullable amount or the date may
        /// be absent afterwards.
        /// </summary>
        public Billing(string currency, DateTime? date, double? discount, string discountDisplay, double? price, string priceDisplay, double? priceDiscounted, string priceDiscountedDisplay, double? discountPercentage, string discountPercentageDisplay)
        {
            this.currency = currency;
            this.date = date;
            this.discount = discount;
            this.discountDisplay = discountDisplay;
            this.price = price;
            this.priceDisplay = priceDisplay;
            this.priceDiscounted = priceDiscounted;
            this.priceDiscountedDisplay = priceDiscountedDisplay;
            this.discountPercentage = discountPercentage;
            this.discountPercentageDisplay = discountPercentageDisplay;
        }

        [System.Runtime.Serialization.DataMember]
        public string currency { set; get; }
        [System.Runtime.Serialization.DataMember]
        public DateTime? date { set; get; }
        [System.Runtime.Serialization.DataMember]
        public double? discount { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string discountDisplay { set; get; }
        [System.Runtime.Serialization.DataMember]
        public double? price { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string priceDisplay { set; get; }
        [System.Runtime.Serialization.DataMember]
        public double? priceDiscounted { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string priceDiscountedDisplay { set; get; }

        /// <summary>
        /// Unlike the members around it, this property has no DataMember attribute, so a data
        /// contract serializer skips it and only the percentage's display string is part of the
        /// contract.
        /// </summary>
        public double? discountPercentage { set; get; }
        [System.Runtime.Serialization.DataMember]
        public string discountPercentageDisplay { set; get; }
    }
}

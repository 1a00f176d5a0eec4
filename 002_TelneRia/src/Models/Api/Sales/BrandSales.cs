using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.Sales
{
    /// <summary>
    /// A period and a corresponding list of sales
    /// </summary>
    [DataContract]
    public class BrandSales
    {
        /// <summary>
        /// The list is stored by reference, not copied, and the data contract serializer skips this
        /// constructor when deserializing.
        /// </summary>
        public BrandSales(SalePeriod _period, List<BrandSale> _sales)
        {
            period = _period;
            sales = _sales;
        }

        [DataMember]
        public SalePeriod period { get; set; }

        [DataMember]
        public List<BrandSale> sales { get; set; }
    }
}

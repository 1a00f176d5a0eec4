/*
 * Serializable data contract pairing one sale period with a list of per-category brand sale
 * groups.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.Sales
{
    [DataContract]
    public class CategoriesBrandSales
    {
        [DataMember]
        public SalePeriod period { get; set; }

        [DataMember]
        public List<CategoryBrandSale> sales { get; set; }
    }
}

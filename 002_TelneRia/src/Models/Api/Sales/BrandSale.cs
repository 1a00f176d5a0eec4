/*
 * Pairs a guid with the list of Sale records that belong to it, both exposed as data members for
 * serialization.
 */
using System.Collections.Generic;

namespace Telneria.Models.Api.Sales
{
    [System.Runtime.Serialization.DataContract]
    public class BrandSale
    {

        [System.Runtime.Serialization.DataMember]
        public string guid { set; get; }
        [System.Runtime.Serialization.DataMember]
        public List<Sale> data { set; get; }

    }
}

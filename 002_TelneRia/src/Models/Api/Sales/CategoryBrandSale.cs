/*
 * Serializable pairing of a guid with a list of brand sale records.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.Sales
{
    [DataContract]
    public class CategoryBrandSale
    {
        [DataMember]
        public string guid { get; set; }
        /// <summary>
        /// Brand sales grouped under the guid above.
        /// </summary>
        [DataMember]
        public List<BrandSale> data { get; set; }
    }
}

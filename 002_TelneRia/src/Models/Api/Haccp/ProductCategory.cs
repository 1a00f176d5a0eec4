using System.Runtime.Serialization;

namespace Telneria.Models.Api.Haccp
{
    /// <summary>What the equipment stores (its HACCP content type).</summary>
    [DataContract]
    public class ProductCategory
    {
        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public string name { get; set; }
    }
}

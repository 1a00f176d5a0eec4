using System.Runtime.Serialization;
using Telneria.Models.Api.Sales;

namespace Telneria.Models.Api
{
    /// <summary>A drink a selection can pour: its product, colours and logo.</summary>
    [DataContract]
    public class Recipe
    {
        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string productGuid { get; set; }

        /// <summary>"#RRGGBB".</summary>
        [DataMember]
        public string firstColor { get; set; }

        [DataMember]
        public string secondColor { get; set; }

        /// <summary>The logo's address (an ImageSource converts from it).</summary>
        [DataMember]
        public string logo { get; set; }

        public Product toProduct() => new Product(firstColor, secondColor, name) { productGuid = productGuid, logo = logo };
    }
}

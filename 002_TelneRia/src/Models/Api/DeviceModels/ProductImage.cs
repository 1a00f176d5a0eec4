/*
 * Serializable wrapper around a single link to a product image.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels
{
    [DataContract]
    public class ProductImage
    {
        [DataMember] public string Href { get; set; }
    }
}

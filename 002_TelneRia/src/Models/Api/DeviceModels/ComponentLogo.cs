/*
 * Serializable wrapper around a single link to a component's logo image.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels
{
    [DataContract]
    public class ComponentLogo
    {
        [DataMember] public string Href { get; set; }
    }
}

/*
 * Serializable wrapper around a single link to a solution action.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels
{
    [DataContract]
    public class SolutionActionLink
    {
        [DataMember] public string Href { get; set; }
    }
}

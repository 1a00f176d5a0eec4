using System.Runtime.Serialization;
using Telneria.Models.Api.LocationsModels;

namespace Telneria.Models.Api.Plants
{
    /// <summary>The place at a location where equipment is installed.</summary>
    [DataContract]
    public class PlantCore
    {
        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public LocationCore location { get; set; }
    }
}

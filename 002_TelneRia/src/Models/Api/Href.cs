using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    /// <summary>A link to another resource of the back-end, relative to its base address.</summary>
    [DataContract]
    public class Href
    {
        [DataMember]
        public string href { get; set; }
    }
}

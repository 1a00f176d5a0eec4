using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    /// <summary>A set of values sent to the back-end (no value twice), e.g. the roles of a user.</summary>
    [DataContract]
    public class SimpleSet<T>
    {
        public SimpleSet(List<T> list)
        {
            this.list = new List<T>(new HashSet<T>(list));
        }

        [DataMember]
        public List<T> list { get; set; }
    }
}

using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    /// <summary>A list as the back-end sends it.</summary>
    [DataContract]
    public class SimpleList<T>
    {
        public SimpleList()
        {
        }

        public SimpleList(List<T> list)
        {
            this.list = list;
        }

        [DataMember]
        public List<T> list { get; set; } = new List<T>();
    }

    /// <summary>
    /// One page of a longer list: count items in this page, total in all, and the link to the
    /// next page (null on the last).
    /// </summary>
    [DataContract]
    public class PagingList<T> : SimpleList<T>
    {
        [DataMember]
        public int count { get; set; }

        [DataMember]
        public int total { get; set; }

        [DataMember]
        public PagingLinks links { get; set; } = new PagingLinks();
    }

    [DataContract]
    public class PagingLinks
    {
        [DataMember]
        public string next { get; set; }
    }
}

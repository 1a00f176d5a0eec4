/*
 * Carries the start, end and guid parameters of a rank request as plain strings, with no parsing
 * or validation here.
 */
namespace Telneria.Models.Api.Sales
{
    [System.Runtime.Serialization.DataContract]
    public class RankParams
    {

        [System.Runtime.Serialization.DataMember]
        public string start { set; get; }

        [System.Runtime.Serialization.DataMember]
        public string end { set; get; }

        [System.Runtime.Serialization.DataMember]
        public string guid { set; get; }

    }
}

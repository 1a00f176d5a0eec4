/*
 * Pairs a code string with a nullable `scanned` flag.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class Code
    {
        [DataMember] public string code { get; set; }
        /// <summary>
        /// Being nullable, `scanned` can be left unset, which is distinct from true or false.
        /// </summary>
        [DataMember] public bool? scanned { get; set; }
        public Code(string code, bool? scanned)
        {
            this.code = code;
            this.scanned = scanned;
        }
        public Code()
        {
        }
    }
}

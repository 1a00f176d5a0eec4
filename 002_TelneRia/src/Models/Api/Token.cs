/*
 * Maps an OAuth-style token response: the DataMember names bind the snake_case JSON keys
 * (access_token, token_type, refresh_token, scope) to these properties.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class Token
    {
        [DataMember(Name = "access_token")]
        public string token { get; set; }

        [DataMember(Name = "token_type")]
        public string tokenType { get; set; }

        [DataMember(Name = "refresh_token")]
        public string refreshToken { get; set; }

        [DataMember(Name = "scope")]
        public string scope { get; set; }
    }
}

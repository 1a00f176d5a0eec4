using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    /// <summary>A role a user can hold, with the permissions it grants.</summary>
    [DataContract]
    public class Role
    {
        /// <summary>The "no role chosen" entry of a role picker; never sent.</summary>
        public static readonly Role ROLE_NONE = new Role { code = null, name = "-" };

        [DataMember]
        public string guid { get; set; }

        [DataMember]
        public string code { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public List<string> permissions { get; set; }
    }
}

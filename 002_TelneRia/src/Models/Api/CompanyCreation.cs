/*
 * Carries the name, type GUID and country sent to create a company, and offers no parameterless
 * constructor.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class CompanyCreation
    {
        [DataMember] public string name { get; set; }
        /// <summary>
        /// The type GUID is expected to be one of the `Company.COMPANY_TYPE_*` values.
        /// </summary>
        [DataMember] public string typeGuid { get; set; }
        [DataMember] public string country { get; set; }

        public CompanyCreation(string name, string typeGuid, string country)
        {
            this.name = name;
            this.typeGuid = typeGuid;
            this.country = country;
        }
    }
}

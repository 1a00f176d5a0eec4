/*
 * Pairs a date string with the guid of a thermostat model, for a thermostat setup.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class ThermostatSetup
    {
        public ThermostatSetup(string date, string modelGuid)
        {
            this.date = date;
            this.modelGuid = modelGuid;
        }

        [DataMember]
        public string date { get; set; }

        [DataMember]
        public string modelGuid { get; set; }
    }
}

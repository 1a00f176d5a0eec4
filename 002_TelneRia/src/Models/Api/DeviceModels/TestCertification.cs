/*
 * Serializable test certification record with a hash, the certification time as both a DateTime
 * and a preformatted string, its identifiers, and the certifying user's name and surname.
 */
using System;
using System.Runtime.Serialization;

namespace Telneria.Models.Api.DeviceModels {
    [DataContract]
    public class TestCertification {
        [DataMember]
        public string CertificationHash { get; set; }
        /// <summary>
        /// FormattedCertificationTime is a separate serialized value and is not derived from this
        /// one here.
        /// </summary>
        [DataMember]
        public DateTime CertificationTime { get; set; }
        [DataMember]
        public string FormattedCertificationTime { get; set; }
        [DataMember]
        public string Guid { get; set; }
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string UserGuid { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string UserSurname { get; set; }

        public TestCertification() {
        }
    }
}

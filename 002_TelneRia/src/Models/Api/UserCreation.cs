/*
 * Carries the payload for creating a user. A challenge value and its type prove the right to
 * register, and the optional fields carry the profile, consent flags, company and roles.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class UserCreation
    {
        /// <summary>
        /// Values meant for challengeType. These static fields are not data members, so they are
        /// never written into the payload.
        /// </summary>
        public static string CHALLENGE_TYPE_COMPANY = "COMPANY";
        public static string CHALLENGE_TYPE_DEVICE_PIN = "DEVICE_PIN";

        /// <summary>
        /// Only challenge and challengeType are required. The nullable consent and notification
        /// flags default to false rather than null, so they are sent as false unless a caller
        /// passes null explicitly. Reference fields, including roles, default to null.
        /// </summary>
        public UserCreation(string challenge, string challengeType, CompanyCreation company = null, string email = null, string locale = null, string name = null, string password = null, string phone = null, bool? privacyPolicyOK = false, bool? receiveEmailNotifications = false, bool? receivePushNotifications = false, string surname = null, bool? termsOfServiceOK = false, string timezone = null, string username = null, List<string> roles = null)
        {
            this.challenge = challenge;
            this.challengeType = challengeType;
            this.company = company;
            this.email = email;
            this.locale = locale;
            this.name = name;
            this.password = password;
            this.phone = phone;
            this.privacyPolicyOK = privacyPolicyOK;
            this.receiveEmailNotifications = receiveEmailNotifications;
            this.receivePushNotifications = receivePushNotifications;
            this.surname = surname;
            this.termsOfServiceOK = termsOfServiceOK;
            this.timezone = timezone;
            this.username = username;
            this.roles = roles;
        }

        [DataMember]
        public string challenge { get; set; }

        [DataMember]
        public string challengeType { get; set; }

        [DataMember]
        public CompanyCreation company { get; set; }

        [DataMember]
        public string email { get; set; }

        [DataMember]
        public string locale { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string password { get; set; }

        [DataMember]
        public string phone { get; set; }

        [DataMember]
        public bool? privacyPolicyOK { get; set; }

        [DataMember]
        public bool? receiveEmailNotifications { get; set; }

        [DataMember]
        public bool? receivePushNotifications { get; set; }

        [DataMember]
        public string surname { get; set; }

        [DataMember]
        public bool? termsOfServiceOK { get; set; }

        [DataMember]
        public string timezone { get; set; }

        [DataMember]
        public string username { get; set; }

        [DataMember]
        public List<string> roles { get; set; }
    }
}

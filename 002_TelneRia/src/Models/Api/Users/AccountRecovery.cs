using System.Runtime.Serialization;

namespace Telneria.Models.Api.Users
{
    /// <summary>Asks for a one-time code by e-mail to the account with this address.</summary>
    [DataContract]
    public class AccountRecovery
    {
        [DataMember]
        public string email { get; set; }
    }

    /// <summary>Sets the account's username and password with the code the e-mail gave.</summary>
    [DataContract]
    public class PasswordRecovery
    {
        [DataMember]
        public string otp { get; set; }

        [DataMember]
        public string username { get; set; }

        [DataMember]
        public string password { get; set; }
    }
}

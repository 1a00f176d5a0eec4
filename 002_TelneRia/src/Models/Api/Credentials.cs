/*
 * Carries a username with its current and new password in the body of a credentials request.
 */
using System.Runtime.Serialization;

namespace Telneria.Models.Api
{
    [DataContract]
    public class Credentials
    {
        /// <summary>
        /// The old and new passwords are kept as separate members, so the request can carry both.
        /// </summary>
        [DataMember] public string oldPassword { get; set; }
        [DataMember] public string password { get; set; }
        [DataMember] public string username { get; set; }

        public Credentials(string oldPassword, string password, string username)
        {
            this.oldPassword = oldPassword;
            this.password = password;
            this.username = username;
        }

        public Credentials()
        {
        }
    }
}

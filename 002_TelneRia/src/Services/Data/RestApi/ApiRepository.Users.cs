using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Telneria.Models.Api;
using Telneria.Models.Api.Users;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.Services.Data.RestApi
{
    public static partial class ApiRepository
    {
        #region Account recovery

        /// <summary>Sends a one-time code to the account with this e-mail.</summary>
        public static Task<ApiResponse<object>> RecoverUser(string email) =>
            ApiService.Post<object>(UriGenerator.GetSupportRecoveryAccount(), new AccountRecovery { email = email });

        /// <summary>Sets username and password with the code; errors isInvalidOTP, isInvalidUsername.</summary>
        public static Task<ApiResponse<object>> ConsumeOtp(string otp, string password, string username) =>
            ApiService.Put<object>(UriGenerator.GetSupportRecoveryPassword(),
                new PasswordRecovery { otp = otp, username = username, password = password });

        #endregion

        #region Company accounts

        /// <summary>Creates an account in the logged user's company; it gets its password by e-mail.</summary>
        public static Task<ApiResponse<User>> Signup(UserCreation creation, RequestsOptions options) =>
            ApiContentService.Send<User>(HttpMethod.Post, UriGenerator.UrlFromRestApiPath("users"),
                new StringContent(JsonConvert.SerializeObject(creation), Encoding.UTF8, options.ContentType));

        public static Task<ApiResponse<PagingList<User>>> GetUsers(UserFilter.Map filter) =>
            ApiService.Get<PagingList<User>>(UriGenerator.GetUsers(filter));

        /// <summary>The roles the logged user may give.</summary>
        public static Task<ApiResponse<SimpleList<Role>>> GetUserRoleManaged() =>
            ApiService.Get<SimpleList<Role>>(UriGenerator.GetUserRoleManagedUrl());

        public static Task<ApiResponse<User>> PutUserRoles(string userGuid, SimpleSet<string> roles) =>
            ApiService.Put<User>(UriGenerator.GetRolesUri(userGuid), roles);

        /// <summary>Disables the account.</summary>
        public static Task<ApiResponse<object>> PostBanUser(string userGuid) =>
            ApiService.Post<object>(UriGenerator.UserBan(userGuid));

        /// <summary>Enables the account again.</summary>
        public static Task<ApiResponse<object>> DeleteUserBan(string userGuid) =>
            ApiService.Delete<object>(UriGenerator.DeleteUserBan(userGuid));

        public static Task<ApiResponse<object>> DeleteUser(string userGuid) =>
            ApiService.Delete<object>(UriGenerator.GetSpecificUser(userGuid));

        /// <summary>Gives the account a new password, sent to its e-mail.</summary>
        public static Task<ApiResponse<object>> ResetUserPassword(string userGuid) =>
            ApiService.Post<object>(UriGenerator.ResetUserPassword(userGuid));

        #endregion
    }
}

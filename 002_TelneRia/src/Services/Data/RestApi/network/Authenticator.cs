using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Telneria.Models.Api;
using Telneria.Pages;
using Telneria.Services.Notifications;
using Xamarin.Essentials;

namespace Telneria.Services.Data.RestApi.network
{
    /// <summary>
    /// The login: the OAuth token (kept in secure storage so the next start logs in by itself),
    /// its refresh, the logged-in user, and the device a user reclaimed before logging in.
    /// </summary>
    public class Authenticator
    {
        private const string TOKEN_KEY = "auth_token";
        private const string RECLAIMED_DEVICE_KEY = "reclaimed_device";
        private const string USER_KEY = "logged_user";

        private static readonly Authenticator Instance = new Authenticator();

        private Token _token;

        /// <summary>The refresh under way, and the token it replaces.</summary>
        private (string refused, Task<bool> refresh) _refreshing;

        /// <summary>The instance, with the user of the kept login from the app's start until logout.</summary>
        public static Authenticator Get()
        {
            if (Instance.LoggedUser == null && Preferences.Get(USER_KEY, null) is string stored)
                Instance.LoggedUser = JsonConvert.DeserializeObject<User>(stored);
            return Instance;
        }

        /// <summary>
        /// The same instance, for code that runs outside the app's own flow (a push message
        /// received in the background), where LoggedUser may not be loaded yet.
        /// </summary>
        public static Authenticator UnsafeGet() => Instance;

        /// <summary>Null until a login succeeds (it is kept for the next starts), and again after logout.</summary>
        public User LoggedUser { get; private set; }

        internal string AccessToken => _token?.token;

        /// <summary>
        /// Password grant; on success the token is stored and the user loaded.
        /// </summary>
        public async Task<ApiResponse<User>> Login(string username, string password)
        {
            var url = UriGenerator.GetTokenUrl()
                      + UriGenerator.Params.ParamGrantType + "=password&"
                      + UriGenerator.Params.ParamUsername + "=" + Uri.EscapeDataString(username) + "&"
                      + UriGenerator.Params.ParamPassword + "=" + Uri.EscapeDataString(password) + "&";
            var tokenResponse = await ApiService.SendOnce<Token>(HttpMethod.Post, url, null, null);
            if (tokenResponse.Error != null)
                return new ApiResponse<User>(tokenResponse.Error);

            await SetToken(tokenResponse.Response);
            return await LoadUser();
        }

        /// <summary>
        /// Logs in again with the token kept from the last login, refreshing it when it expired.
        /// </summary>
        /// <returns>false when there is no usable stored login</returns>
        public async Task<bool> LoginWithStoredToken()
        {
            var stored = await SecureStorage.GetAsync(TOKEN_KEY);
            if (string.IsNullOrEmpty(stored))
            {
                // Nothing kept: no token of an earlier session is sent (e.g. with a sign-up).
                await Logout();
                return false;
            }

            _token = JsonConvert.DeserializeObject<Token>(stored);
            var check = await ApiService.SendOnce<object>(HttpMethod.Get,
                UriGenerator.GetCheckTokenUrl() + UriGenerator.Params.ParamToken + "=" + Uri.EscapeDataString(_token.token) + "&",
                null, null);
            // A server that cannot be reached (status 0) keeps the login for the next start.
            if (check.Error != null && (check.Error.StatusCode == 0 || !await RefreshToken()))
                return false;

            return (await LoadUser()).Error == null;
        }

        /// <summary>
        /// A token for a call the server refused with this one: the calls refused together share
        /// one refresh (a refresh token serves once), and a token already replaced (refreshed, or
        /// a new login) is not refreshed again.
        /// </summary>
        /// <returns>true when a newer token than the refused one is there</returns>
        public Task<bool> RefreshToken(string refused)
        {
            lock (this)
            {
                if (_token == null || _token.token != refused)
                    return Task.FromResult(_token != null);
                if (_refreshing.refused != refused)
                    _refreshing = (refused, RefreshToken());
                return _refreshing.refresh;
            }
        }

        /// <returns>true when a new token replaced the expired one</returns>
        public async Task<bool> RefreshToken()
        {
            if (_token?.refreshToken == null)
                return false;

            var url = UriGenerator.GetTokenUrl()
                      + UriGenerator.Params.ParamGrantType + "=refresh_token&"
                      + UriGenerator.Params.ParamRefreshToken + "=" + Uri.EscapeDataString(_token.refreshToken) + "&";
            var response = await ApiService.SendOnce<Token>(HttpMethod.Post, url, null, null);
            if (response.Error != null)
            {
                // Only a refusal ends the login: an unreachable server keeps it.
                if (response.Error.StatusCode != 0)
                    await Logout();
                return false;
            }

            await SetToken(response.Response);
            return true;
        }

        /// <summary>Reads the logged-in user again, e.g. after the user changed.</summary>
        public async Task<ApiResponse<User>> LoadUser()
        {
            var user = await ApiService.Get<User>(UriGenerator.GetCurrentUserUrl());
            if (user.Error == null)
            {
                LoggedUser = user.Response;
                Preferences.Set(USER_KEY, JsonConvert.SerializeObject(LoggedUser));
                // Alarm notifications for this user reach the phone through the user's topic.
                var notifications = AppNotificationManager.GetInstance();
                notifications.SubscribeToTopic(notifications.GetTopicFromUser(LoggedUser.guid));
            }
            return user;
        }

        /// <summary>Forgets the login: the token, its stored copy, the user and the notice kept for it.</summary>
        public Task Logout()
        {
            if (LoggedUser != null)
            {
                var notifications = AppNotificationManager.GetInstance();
                notifications.UnsubscribeToTopic(notifications.GetTopicFromUser(LoggedUser.guid));
            }

            // The kept user goes first: Get() reloads it while LoggedUser is null.
            Preferences.Remove(USER_KEY);
            _token = null;
            LoggedUser = null;
            SecureStorage.Remove(TOKEN_KEY);
            App.PendingNotification = null;
            return Task.CompletedTask;
        }

        public async Task LogoutAndGoToLogin()
        {
            await Logout();
            await CommonFlowDecisors.Login.Get().NextAsync(CommonFlowDecisors.Login.Actions.LOGIN_REQUIRED);
        }

        /// <returns>the device the user reclaimed before logging in, or null</returns>
        public DeviceReclaim GetReclaimedDevice()
        {
            var stored = Preferences.Get(RECLAIMED_DEVICE_KEY, null);
            return stored == null ? null : JsonConvert.DeserializeObject<DeviceReclaim>(stored);
        }

        /// <summary>Keeps the device to reclaim at the next login.</summary>
        public void SetReclaimedDevice(DeviceReclaim reclaim)
        {
            Preferences.Set(RECLAIMED_DEVICE_KEY, JsonConvert.SerializeObject(reclaim));
        }

        public void RemoveReclaimedDevice()
        {
            Preferences.Remove(RECLAIMED_DEVICE_KEY);
        }

        private async Task SetToken(Token token)
        {
            _token = token;
            await SecureStorage.SetAsync(TOKEN_KEY, JsonConvert.SerializeObject(token));
        }
    }
}

using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Telneria.Services.Data.RestApi.network
{
    /// <summary>
    /// The HTTP side of the back-end calls: JSON in and out, the login's bearer token on each
    /// call, and one token refresh when the server says the token expired.
    /// </summary>
    public static class ApiService
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>An address that carries the token itself, for images loaded by URL.</summary>
        public static string AddUriToken(string url)
        {
            return url + "access_token=" + Authenticator.Get().AccessToken + "&";
        }

        public static Task<ApiResponse<T>> Get<T>(string url) => Send<T>(HttpMethod.Get, url, null);

        public static Task<ApiResponse<T>> Post<T>(string url, object body = null) => Send<T>(HttpMethod.Post, url, body);

        public static Task<ApiResponse<T>> Put<T>(string url, object body = null) => Send<T>(HttpMethod.Put, url, body);

        public static Task<ApiResponse<T>> Patch<T>(string url, object body) => Send<T>(HttpMethod.Patch, url, body);

        public static Task<ApiResponse<T>> Delete<T>(string url) => Send<T>(HttpMethod.Delete, url, null);

        /// <summary>A call made with the token of the login; an expired token is refreshed once.</summary>
        public static async Task<ApiResponse<T>> Send<T>(HttpMethod method, string url, object body)
        {
            var response = await SendOnce<T>(method, url, body, Authenticator.Get().AccessToken);
            if (response.Error != null && response.Error.IsAuthError() && await Authenticator.Get().RefreshToken())
                response = await SendOnce<T>(method, url, body, Authenticator.Get().AccessToken);
            return response;
        }

        public static async Task<ApiResponse<T>> SendOnce<T>(HttpMethod method, string url, object body, string token)
        {
            using var request = new HttpRequestMessage(method, url);
            if (token != null)
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json");

            try
            {
                using var response = await Client.SendAsync(request);
                var text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    return new ApiResponse<T>(new ApiError(response.StatusCode, ParseError(text)));

                return new ApiResponse<T>(string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text, JsonSettings));
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException)
            {
                return new ApiResponse<T>(new ApiError(0, new ApiError.ParsedError { error = e.GetType().Name, message = e.Message }));
            }
        }

        private static ApiError.ParsedError ParseError(string text)
        {
            try
            {
                return JsonConvert.DeserializeObject<ApiError.ParsedError>(text);
            }
            catch (JsonException)
            {
                return new ApiError.ParsedError { error = "unknown", message = text };
            }
        }
    }
}

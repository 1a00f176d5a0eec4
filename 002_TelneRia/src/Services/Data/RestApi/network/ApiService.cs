using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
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
        private static readonly TimeSpan JsonTimeout = TimeSpan.FromSeconds(30);

        /// <summary>Uploads and downloads of whole files get longer.</summary>
        internal static readonly TimeSpan ContentTimeout = TimeSpan.FromSeconds(60);

        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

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
        public static Task<ApiResponse<T>> Send<T>(HttpMethod method, string url, object body) =>
            Send(method, url, JsonBody(body), Array.Empty<KeyValuePair<string, string>>(), ReadJson<T>, JsonTimeout);

        /// <summary>One call with the given token (null: none), without refreshing it.</summary>
        public static Task<ApiResponse<T>> SendOnce<T>(HttpMethod method, string url, object body, string token) =>
            SendOnce(method, url, JsonBody(body), Array.Empty<KeyValuePair<string, string>>(), ReadJson<T>, JsonTimeout, token);

        /// <summary>
        /// Any call: the body as made (sent again after a refresh), extra headers, and how the
        /// answer is read.
        /// </summary>
        internal static async Task<ApiResponse<T>> Send<T>(HttpMethod method, string url, HttpContent content,
            KeyValuePair<string, string>[] headers, Func<HttpResponseMessage, Task<T>> read, TimeSpan timeout)
        {
            var token = Authenticator.Get().AccessToken;
            var response = await SendOnce(method, url, content, headers, read, timeout, token);
            if (response.Error != null && response.Error.IsAuthError() && await Authenticator.Get().RefreshToken(token))
                response = await SendOnce(method, url, content, headers, read, timeout, Authenticator.Get().AccessToken);
            return response;
        }

        internal static async Task<T> ReadJson<T>(HttpResponseMessage response)
        {
            var text = await response.Content.ReadAsStringAsync();
            return string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text, JsonSettings);
        }

        private static HttpContent JsonBody(object body) => body == null
            ? null
            : new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json");

        private static async Task<ApiResponse<T>> SendOnce<T>(HttpMethod method, string url, HttpContent content,
            KeyValuePair<string, string>[] headers, Func<HttpResponseMessage, Task<T>> read, TimeSpan timeout, string token)
        {
            // Not disposed: disposing the request would dispose content, which a retry sends again.
            var request = new HttpRequestMessage(method, url) { Content = content };
            if (token != null)
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            foreach (var header in headers)
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);

            try
            {
                using var cancel = new CancellationTokenSource(timeout);
                using var response = await Client.SendAsync(request, cancel.Token);
                if (response.IsSuccessStatusCode)
                    return new ApiResponse<T>(await read(response));

                var text = await response.Content.ReadAsStringAsync();
                return new ApiResponse<T>(new ApiError(response.StatusCode, ParseError(text)));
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
                return JsonConvert.DeserializeObject<ApiError.ParsedError>(text) ?? new ApiError.ParsedError { error = "unknown" };
            }
            catch (JsonException)
            {
                return new ApiError.ParsedError { error = "unknown", message = text };
            }
        }
    }
}

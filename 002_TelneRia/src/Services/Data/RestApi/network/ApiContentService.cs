using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Telneria.Services.Data.RestApi.network
{
    /// <summary>
    /// The calls ApiService's JSON bodies do not cover: a body already made (multipart, a JSON
    /// text), extra request headers, and files downloaded as bytes with their headers. Same token
    /// and one refresh as ApiService; the body is sent again after a refresh.
    /// </summary>
    public static class ApiContentService
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        public static Task<ApiResponse<T>> Send<T>(HttpMethod method, string url, HttpContent content,
            params KeyValuePair<string, string>[] headers) =>
            Send(method, url, content, headers, async response =>
            {
                var text = await response.Content.ReadAsStringAsync();
                return string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text, JsonSettings);
            });

        /// <summary>The body as bytes; headers (may be null) keeps what the answer said about them.</summary>
        public static Task<ApiResponse<byte[]>> GetBytes(string url, HeadersReader headers) =>
            Send(HttpMethod.Get, url, null, Array.Empty<KeyValuePair<string, string>>(), async response =>
            {
                headers?.Read(response);
                return await response.Content.ReadAsByteArrayAsync();
            });

        private static async Task<ApiResponse<T>> Send<T>(HttpMethod method, string url, HttpContent content,
            KeyValuePair<string, string>[] headers, Func<HttpResponseMessage, Task<T>> read)
        {
            var response = await SendOnce(method, url, content, headers, read);
            if (response.Error != null && response.Error.IsAuthError() && await Authenticator.Get().RefreshToken())
                response = await SendOnce(method, url, content, headers, read);
            return response;
        }

        private static async Task<ApiResponse<T>> SendOnce<T>(HttpMethod method, string url, HttpContent content,
            KeyValuePair<string, string>[] headers, Func<HttpResponseMessage, Task<T>> read)
        {
            // Not disposed: disposing the request would dispose content, which a retry sends again.
            var request = new HttpRequestMessage(method, url) { Content = content };
            var token = Authenticator.Get().AccessToken;
            if (token != null)
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            foreach (var header in headers)
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);

            try
            {
                using var response = await Client.SendAsync(request);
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

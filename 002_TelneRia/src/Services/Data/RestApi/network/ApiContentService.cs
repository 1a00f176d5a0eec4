using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Telneria.Services.Data.RestApi.network
{
    /// <summary>
    /// The calls ApiService's JSON bodies do not cover: a body already made (multipart, a JSON
    /// text), extra request headers, and files downloaded as bytes with their headers. They go
    /// through ApiService's calls, with the same token and one refresh.
    /// </summary>
    public static class ApiContentService
    {
        public static Task<ApiResponse<T>> Send<T>(HttpMethod method, string url, HttpContent content,
            params KeyValuePair<string, string>[] headers) =>
            ApiService.Send(method, url, content, headers, ApiService.ReadJson<T>, ApiService.ContentTimeout);

        /// <summary>The body as bytes; headers (may be null) keeps what the answer said about them.</summary>
        public static Task<ApiResponse<byte[]>> GetBytes(string url, HeadersReader headers) =>
            ApiService.Send(HttpMethod.Get, url, null, Array.Empty<KeyValuePair<string, string>>(), async response =>
            {
                headers?.Read(response);
                return await response.Content.ReadAsByteArrayAsync();
            }, ApiService.ContentTimeout);
    }
}

using System.Net;
using System.Runtime.Serialization;

using Telneria.Services.Data.RestApi.network;

namespace Telneria.Services.Data.RestApi
{
    /// <summary>
    /// What a call to the back-end gave: its Response, or an Error (and then no Response).
    /// </summary>
    public class ApiResponse<T>
    {
        public T Response { get; }
        public ApiError Error { get; }

        public ApiResponse(T response)
        {
            Response = response;
        }

        public ApiResponse(ApiError error)
        {
            Error = error;
        }

        /// <summary>Read as an answer of any kind, where only Error and a Response's presence matter.</summary>
        public static implicit operator ApiResponse<object>(ApiResponse<T> response) =>
            response.Error != null ? new ApiResponse<object>(response.Error) : new ApiResponse<object>(response.Response);
    }
}

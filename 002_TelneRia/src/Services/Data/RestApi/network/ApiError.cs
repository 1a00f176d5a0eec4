using System.Net;
using System.Runtime.Serialization;

namespace Telneria.Services.Data.RestApi.network
{
    /// <summary>
    /// A failed call: the HTTP status (0 when the server could not be reached) and the error the
    /// server described in its body.
    /// </summary>
    public class ApiError
    {
        public const string INVALID_TOKEN = "invalid_token";
        public const string INVALID_GRANT = "invalid_grant";
        public const string INVALID_OTP = "invalid_otp";
        public const string INVALID_USERNAME = "invalid_username";
        public const string DEVICE_NOT_RECLAIMABLE = "device_not_reclaimable";
        public const string ACCESS_RESTRICTED = "access_restricted";
        public const string GEOLOCALIZATION_FAILED = "geolocalization_failed";

        public HttpStatusCode StatusCode { get; }
        public ParsedError parsedError { get; }

        public ApiError(HttpStatusCode statusCode, ParsedError parsedError)
        {
            StatusCode = statusCode;
            this.parsedError = parsedError;
        }

        /// <summary>The login is not (or no longer) valid: the user has to log in again.</summary>
        public bool IsAuthError() => StatusCode == HttpStatusCode.Unauthorized || parsedError?.error == INVALID_TOKEN;

        public bool isNotFound() => StatusCode == HttpStatusCode.NotFound;

        public bool isInvalidOTP() => parsedError?.error == INVALID_OTP;

        public bool isInvalidUsername() => parsedError?.error == INVALID_USERNAME;

        /// <summary>The device exists but cannot change hands (e.g. a customer already holds it).</summary>
        public bool isDeviceNotReclaimableError() => parsedError?.error == DEVICE_NOT_RECLAIMABLE;

        /// <summary>The user may not see the resource: to the user it does not exist.</summary>
        public bool isAccessRestricted() => parsedError?.error == ACCESS_RESTRICTED;

        /// <summary>The user may not do this (e.g. a wrong PIN for the device).</summary>
        public bool isForbidden() => StatusCode == HttpStatusCode.Forbidden;

        /// <summary>The address given could not be placed on the map.</summary>
        public bool isGeocalizzationFailed() => parsedError?.error == GEOLOCALIZATION_FAILED;

        public override string ToString() => $"{(int)StatusCode} {parsedError?.error}: {parsedError?.message}";

        [DataContract]
        public class ParsedError
        {
            [DataMember]
            public string error { get; set; }

            [DataMember]
            public string message { get; set; }
        }
    }
}

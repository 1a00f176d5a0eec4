/*
 * Builds the JSON body for a HACCP setup request: a dictionary with fixed keys, serialized by
 * Json.NET into StringContent. A null defrost GUID is sent as an empty string, while every other
 * null argument is written as JSON null.
 */
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace Telneria.Models.Api.Haccp
{
    public class HaccpSetup
    {
        private readonly Dictionary<string, object> _dictionary;

        public HaccpSetup(string dateTime, string defrostGuid, string diagnosticTypeGuid, double maxTemp, double minTemp, string productCategoryGuid)
        {
            _dictionary = new Dictionary<string, object>
                {
                    {"date", dateTime},
                    {"defrostDiagnosticGuid", defrostGuid ?? ""},
                    {"diagnosticGuid", diagnosticTypeGuid},
                    {"maxTemperature", maxTemp},
                    {"minTemperature", minTemp},
                    {"productCategoryGuid", productCategoryGuid}
                };
        }

        /// <summary>
        /// StringContent is created without a media type argument, so its content type is
        /// text/plain in UTF-8.
        /// </summary>
        public HttpContent ToHttpContent() => new StringContent(JsonConvert.SerializeObject(this._dictionary));
    }

}

using System.Linq;
using System.Net.Http;

namespace Telneria.Services.Data.RestApi.network
{
    /// <summary>
    /// Keeps the headers of a download the caller needs afterwards: the file's signature
    /// ("X-Signature: SHA256 &lt;base64 r||s&gt;"), which the board checks before taking the file.
    /// </summary>
    public class HeadersReader
    {
        public const string X_SIGNATURE = "x-signature";

        /// <summary>Null until a download that carried the header.</summary>
        public string xSignature { get; private set; }

        internal void Read(HttpResponseMessage response)
        {
            xSignature = response.Headers.TryGetValues(X_SIGNATURE, out var values)
                ? values.FirstOrDefault()?.Trim('"')
                : null;
        }
    }
}

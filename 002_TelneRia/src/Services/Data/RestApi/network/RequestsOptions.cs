namespace Telneria.Services.Data.RestApi.network
{
    /// <summary>How a body is sent: its content type.</summary>
    public class RequestsOptions
    {
        public string ContentType { get; private set; }

        public static RequestsOptions WithApplicationJsonContent() => new RequestsOptions { ContentType = "application/json" };
    }
}

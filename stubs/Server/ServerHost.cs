// Stand-in for the app's back-end: starts it on 127.0.0.1, from Program or in-process from a test.
using System;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Telneria.Server.Endpoints;

namespace Telneria.Server
{
    /// <summary>
    /// <code>
    /// await using var server = await ServerHost.StartAsync(5217);
    /// // server.BaseUrl == "http://127.0.0.1:5217/"; server.Store holds the data
    /// </code>
    /// </summary>
    public static class ServerHost
    {
        public const int DefaultPort = 5217;

        /// <summary>
        /// Starts a server on 127.0.0.1:port (0: any free port) with a store fresh from seed.json,
        /// or the store and tokens of a server that stopped (a restart). Disposing the handle stops it.
        /// </summary>
        public static async Task<ServerHandle> StartAsync(int port = DefaultPort, Store store = null, Tokens tokens = null)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(ServerHost).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));

            var app = builder.Build();
            store ??= Store.FromSeed();
            tokens ??= new Tokens();

            app.Use(CatchErrors);
            app.UseStatusCodePages(c => WriteStatusError(c.HttpContext));
            app.Use((context, next) => Authorize(context, next, store, tokens));

            OAuthEndpoints.Map(app, store, tokens);
            UserEndpoints.Map(app, store);
            CompanyUserEndpoints.Map(app, store);
            LocationEndpoints.Map(app, store);
            EquipmentEndpoints.Map(app, store);
            DeviceEndpoints.Map(app, store);
            AlarmEndpoints.Map(app, store);
            DiagnosticEndpoints.Map(app, store);
            TestEndpoints.Map(app, store);
            SubscriptionEndpoints.Map(app, store);
            MediaEndpoints.Map(app, store);

            try
            {
                await app.StartAsync();
            }
            catch
            {
                await app.DisposeAsync();
                throw;
            }
            var bound = new Uri(app.Urls.First());
            return new ServerHandle(app, store, tokens, bound.Port);
        }

        /// <summary>
        /// Every /v7 call needs "Authorization: Bearer &lt;access_token&gt;" (or, for addresses
        /// loaded as images, "access_token=" in the query) of a live token of an enabled user.
        /// </summary>
        private static Task Authorize(HttpContext context, Func<Task> next, Store store, Tokens tokens)
        {
            if (!context.Request.Path.StartsWithSegments("/v7"))
                return next();

            string header = context.Request.Headers.Authorization.FirstOrDefault();
            string token = header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? header.Substring(7).Trim()
                : context.Request.Query["access_token"].FirstOrDefault();

            // Sign-up (POST v7/users), its documents and account recovery are made before any login.
            if (string.IsNullOrEmpty(token) && (context.Request.Path.StartsWithSegments("/v7/support/recovery")
                    || context.Request.Path.StartsWithSegments("/v7/media/docs")
                    || HttpMethods.IsPost(context.Request.Method) && context.Request.Path.Equals(Paths.USERS)))
                return next();

            string problem = null;
            var grant = tokens.Find(token);
            if (string.IsNullOrEmpty(token))
                problem = "Full authentication is required to access this resource";
            else if (grant == null)
                problem = "Invalid access token: " + token;
            else if (grant.Expires <= DateTimeOffset.UtcNow)
                problem = "Access token expired: " + token;
            else if (!(store.Find(Store.Users, grant.UserGuid) is { } user && OAuthEndpoints.Enabled(user)))
                problem = "User is disabled";

            if (problem != null)
                return Api.Error(StatusCodes.Status401Unauthorized, "invalid_token", problem).ExecuteAsync(context);

            context.Items[Api.UserGuidKey] = grant.UserGuid;
            return next();
        }

        /// <summary>A body that cannot be read gives 400, any other failure 500, both as JSON errors.</summary>
        private static async Task CatchErrors(HttpContext context, Func<Task> next)
        {
            try
            {
                await next();
            }
            catch (Exception e) when (!context.Response.HasStarted)
            {
                var badRequest = e is JsonException or BadHttpRequestException or FormatException;
                context.Response.Clear();
                await (badRequest
                    ? Api.BadRequest(e.Message)
                    : Api.Error(StatusCodes.Status500InternalServerError, "server_error", e.Message)).ExecuteAsync(context);
            }
        }

        /// <summary>An answer with a status and no body (no such path, wrong method) gets a JSON error.</summary>
        private static Task WriteStatusError(HttpContext context)
        {
            var request = context.Request;
            var status = context.Response.StatusCode;
            var body = status switch
            {
                StatusCodes.Status404NotFound => Api.ErrorBody("not_found", "No such path: " + request.Path),
                StatusCodes.Status405MethodNotAllowed => Api.ErrorBody("method_not_allowed", request.Method + " is not allowed on " + request.Path),
                _ => Api.ErrorBody("error", "HTTP " + status)
            };
            return Api.Json(body, status).ExecuteAsync(context);
        }
    }

    /// <summary>A running server: its address, its data and its tokens. Dispose to stop it.</summary>
    public sealed class ServerHandle : IAsyncDisposable
    {
        private readonly WebApplication _app;

        internal ServerHandle(WebApplication app, Store store, Tokens tokens, int port)
        {
            _app = app;
            Store = store;
            Tokens = tokens;
            Port = port;
        }

        public int Port { get; }

        /// <summary>"http://127.0.0.1:&lt;port&gt;/", as the app's URI_BASE.</summary>
        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        public Store Store { get; }

        public Tokens Tokens { get; }

        /// <summary>Completes when the server stops (Ctrl+C, or the handle disposed).</summary>
        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}

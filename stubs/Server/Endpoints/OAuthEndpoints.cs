// Stand-in for the app's back-end: OAuth password and refresh grants, and check_token.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Telneria.Server.Endpoints
{
    public static class OAuthEndpoints
    {
        public static void Map(IEndpointRouteBuilder app, Store store, Tokens tokens)
        {
            // Parameters come in the query string (a form body is read too); an
            // "Authorization: Basic" client header is not checked.
            app.MapPost(Paths.TOKEN, async (HttpRequest request) =>
            {
                string Param(string name) => request.Query[name].FirstOrDefault()
                    ?? (request.HasFormContentType ? (request.Form[name].FirstOrDefault()) : null);
                if (request.HasFormContentType)
                    await request.ReadFormAsync();

                switch (Param("grant_type"))
                {
                    case "password":
                    {
                        var login = Param("username");
                        var user = login == null ? null : FindByLogin(store, login);
                        if (user == null || Store.Str(user, "_password") != Param("password") || !Enabled(user))
                            return Api.Error(StatusCodes.Status400BadRequest, "invalid_grant", "Bad credentials");
                        return TokenAnswer(tokens.Issue(Store.Str(user, "guid"), login));
                    }
                    case "refresh_token":
                    {
                        var grant = tokens.Refresh(Param("refresh_token"));
                        var user = grant == null ? null : store.Find(Store.Users, grant.UserGuid);
                        if (user == null || !Enabled(user))
                            return Api.Error(StatusCodes.Status401Unauthorized, "invalid_token", "Invalid refresh token");
                        return TokenAnswer(grant);
                    }
                    default:
                        return Api.Error(StatusCodes.Status400BadRequest, "unsupported_grant_type",
                            "Unsupported grant type: " + Param("grant_type"));
                }
            });

            app.MapMethods(Paths.CHECK_TOKEN, new[] { "GET", "POST" }, (HttpRequest request) =>
            {
                var grant = tokens.Find(request.Query["token"].FirstOrDefault());
                var user = grant == null || grant.Expires <= DateTimeOffset.UtcNow ? null : store.Find(Store.Users, grant.UserGuid);
                if (user == null)
                    return Api.Error(StatusCodes.Status400BadRequest, "invalid_token", "Token was not recognised");
                return Api.Json(new JsonObject
                {
                    ["active"] = true,
                    ["user_name"] = grant.Login,
                    ["exp"] = grant.Expires.ToUnixTimeSeconds(),
                    ["authorities"] = Views.User(store, user)["permissions"]?.DeepClone()
                });
            });
        }

        /// <summary>
        /// The user who logs in with this name: its "_login" when it has one (an account whose
        /// username is not yet its own), else its "username".
        /// </summary>
        public static JsonObject FindByLogin(Store store, string login) =>
            store.FindBy(Store.Users, u => (Store.Str(u, "_login") ?? Store.Str(u, "username")) == login);

        public static bool Enabled(JsonObject user) => user["enabled"]?.GetValue<bool>() == true;

        private static IResult TokenAnswer(Tokens.Grant grant) => Api.Json(new JsonObject
        {
            ["access_token"] = grant.AccessToken,
            ["token_type"] = "bearer",
            ["refresh_token"] = grant.RefreshToken,
            ["expires_in"] = Math.Max(0, (int)Math.Round((grant.Expires - DateTimeOffset.UtcNow).TotalSeconds)),
            ["scope"] = "read write"
        });
    }
}

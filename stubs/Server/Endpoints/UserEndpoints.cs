// Stand-in for the app's back-end: the users (v7/users/...).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Telneria.Server.Endpoints
{
    public static class UserEndpoints
    {
        /// <summary>The agreement flags the current user may set with PUT v7/users/current?&lt;flag&gt;=true.</summary>
        private static readonly string[] Agreements = { "privacyPolicyOK", "termsOfServiceOK" };

        /// <summary>The fields of the current user a JSON Patch may change.</summary>
        private static readonly string[] Editable = { "name", "surname", "phone", "receivePushNotifications", "receiveEmailNotifications" };

        /// <summary>What the app takes for a username of its own (CommonHelper.IsValidUsername).</summary>
        private static readonly Regex Username = new Regex("^[A-Za-z0-9._-]{4,30}$");

        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            app.MapGet(Paths.USER_CURRENT, (HttpContext context) =>
            {
                var user = store.Find(Store.Users, Api.UserGuid(context));
                return user == null ? Api.NotFound("User") : Api.Json(Views.User(store, user));
            });

            // ?privacyPolicyOK=true&, ?termsOfServiceOK=true&: the user accepted the document.
            app.MapPut(Paths.USER_CURRENT, (HttpContext context) =>
            {
                var flags = Agreements.Where(f => Api.Query(context.Request, f) != null).ToList();
                if (flags.Count == 0)
                    return Api.BadRequest("One of " + string.Join(", ", Agreements) + " is expected");
                if (flags.Any(f => Api.Bool(context.Request, f) == null))
                    return Api.BadRequest("The flags are true or false");
                var user = store.Update(Store.Users, Api.UserGuid(context), u =>
                {
                    foreach (var flag in flags)
                        u[flag] = Api.Bool(context.Request, flag);
                });
                return user == null ? Api.NotFound("User") : Api.Json(Views.User(store, user));
            });

            // [{"op": "replace", "path": "/name" | "/surname" | "/phone" | "/receive...Notifications", "value"}].
            app.MapPatch(Paths.USER_CURRENT, async (HttpContext context) =>
            {
                var operations = (await Api.Body(context.Request)) as JsonArray;
                if (operations == null)
                    return Api.BadRequest("A JSON Patch (an array of operations) is expected");
                foreach (var op in operations)
                {
                    var field = ((string)op?["path"] ?? "").TrimStart('/');
                    if (!Editable.Contains(field))
                        return Api.BadRequest("The user's " + op?["path"] + " cannot be changed");
                    var value = op["value"] as JsonValue;
                    var fits = field.StartsWith("receive") ? value != null && value.TryGetValue(out bool _) : value == null || value.TryGetValue(out string _);
                    if ((string)op["op"] is not ("replace" or "add") || !fits)
                        return Api.BadRequest("Wrong operation or value for " + op["path"]);
                }
                var user = store.Update(Store.Users, Api.UserGuid(context), u =>
                {
                    var view = Store.Copy(u);
                    JsonPatch.Apply(view, operations);
                    foreach (var field in Editable)
                        u[field] = view[field]?.DeepClone();
                    u["incompleteData"] = string.IsNullOrWhiteSpace(Store.Str(u, "name")) || string.IsNullOrWhiteSpace(Store.Str(u, "surname"));
                });
                return user == null ? Api.NotFound("User") : Api.Json(Views.User(store, user));
            });

            // {"oldPassword", "password", "username"}: the user's login name and password. oldPassword
            // must be the password, except for an account that has not yet a username of its own
            // (it logs in with "_login"); a username of another account is refused.
            app.MapPut(Paths.USER_CURRENT_CREDENTIALS, async (HttpContext context) =>
            {
                var body = (await Api.Body(context.Request)) as JsonObject;
                var guid = Api.UserGuid(context);
                var user = store.Find(Store.Users, guid);
                if (user == null)
                    return Api.NotFound("User");
                var old = Store.Str(body, "oldPassword");
                if (old == null ? Store.Str(user, "_login") == null : old != Store.Str(user, "_password"))
                    return Api.Error(StatusCodes.Status400BadRequest, "invalid_password", "The old password is wrong");
                var password = Store.Str(body, "password");
                if (string.IsNullOrEmpty(password))
                    return Api.BadRequest("A password is required");
                var username = Store.Str(body, "username")?.Trim() ?? Store.Str(user, "username");
                if (!Username.IsMatch(username))
                    return Api.Error(StatusCodes.Status400BadRequest, "invalid_username", "The username is not valid");
                if (store.FindBy(Store.Users, u => Store.Key(u) != guid && (Store.Str(u, "username") == username || Store.Str(u, "_login") == username)) != null)
                    return Api.Error(StatusCodes.Status409Conflict, "invalid_username", "The username is taken");
                return Api.Json(Views.User(store, store.Update(Store.Users, guid, u =>
                {
                    u["username"] = username;
                    u["_password"] = password;
                    u.Remove("_login");
                })));
            });
        }
    }
}

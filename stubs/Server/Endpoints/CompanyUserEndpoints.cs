// Stand-in for the app's back-end: a company's accounts (v7/users, roles, ban, password) and
// account recovery by e-mail (v7/support/recovery/...).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Telneria.Server.Endpoints
{
    public static class CompanyUserEndpoints
    {
        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            // The accounts of the caller's company. key: part of name, surname, username or
            // e-mail; enabled; roleIn/roleOut: role codes.
            app.MapGet(Paths.USERS, (HttpContext context) =>
            {
                var q = context.Request;
                var company = Store.Str(Access.User(store, context), "company");
                var key = Api.Query(q, "key")?.ToLowerInvariant();
                var enabled = Api.Bool(q, "enabled");
                var roleIn = q.Query["roleIn"].ToArray();
                var roleOut = q.Query["roleOut"].ToArray();
                bool HasRole(JsonObject u, string[] codes) => (u["roles"] as JsonArray ?? new JsonArray()).Any(r => codes.Contains((string)r));
                var users = store.Where(Store.Users, u => Store.Str(u, "company") == company
                    && (key == null || new[] { "name", "surname", "username", "email" }.Any(f => Store.Str(u, f)?.ToLowerInvariant().Contains(key) == true))
                    && (enabled == null || (u["enabled"]?.GetValue<bool>() == true) == enabled)
                    && (roleIn.Length == 0 || HasRole(u, roleIn)) && (roleOut.Length == 0 || !HasRole(u, roleOut)));
                return Api.Page(q, users.OrderBy(u => Store.Str(u, "surname")).Select(u => (JsonNode)Views.User(store, u)).ToList());
            });

            // A new account of the caller's company, username its e-mail; its password goes by e-mail.
            // Without a caller, a sign-up: {challenge "<device code>:<pin>", company {name, country},
            // username, password, ...} makes a company and its first account.
            app.MapPost(Paths.USERS, async (HttpContext context) =>
            {
                var body = (await Api.Body(context.Request))?.AsObject();
                if (Api.UserGuid(context) == null)
                    return SignUp(store, body);
                var email = Store.Str(body, "email");
                if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
                    return Api.Error(StatusCodes.Status400BadRequest, "invalid_email", "An e-mail address is required");
                if (store.FindBy(Store.Users, u => string.Equals(Store.Str(u, "email"), email, StringComparison.OrdinalIgnoreCase) || Store.Str(u, "username") == email) != null)
                    return Api.Error(StatusCodes.Status409Conflict, "user_exists", "An account with this e-mail exists");
                var caller = Access.User(store, context);
                var user = store.Add(Store.Users, new JsonObject
                {
                    ["company"] = Store.Str(caller, "company"), ["email"] = email, ["enabled"] = true, ["incompleteData"] = false, ["locale"] = Store.Str(body, "locale") ?? "en",
                    ["name"] = Store.Str(body, "name"), ["surname"] = Store.Str(body, "surname"), ["phone"] = Store.Str(body, "phone"),
                    ["privacyPolicyOK"] = false, ["termsOfServiceOK"] = false, ["termsOfServiceRequired"] = true,
                    ["receiveEmailNotifications"] = true, ["receivePushNotifications"] = true,
                    ["roles"] = body?["roles"]?.DeepClone() ?? new JsonArray(), ["timezone"] = Store.Str(caller, "timezone"), ["username"] = email,
                    ["_password"] = NewPassword()
                });
                return Api.Json(Views.User(store, user));
            });

            // The roles the caller may give: those whose permissions it holds all of.
            app.MapGet(Paths.USER_ROLES_MANAGED, (HttpContext context) =>
            {
                var held = Views.User(store, Access.User(store, context))["permissions"].AsArray().Select(p => (string)p).ToHashSet();
                return Api.List(store.Where(Store.Roles, r => r["permissions"].AsArray().All(p => held.Contains((string)p))).Select(Store.Public));
            });

            // {"list": ["ROLE_..."]}
            app.MapPut(Paths.USER_ROLES, async (string guid, HttpContext context) =>
            {
                var roles = (await Api.Body(context.Request))?["list"]?.AsArray();
                if (roles == null || roles.Any(r => store.FindBy(Store.Roles, x => Store.Str(x, "code") == (string)r) == null))
                    return Api.BadRequest("Unknown role");
                var user = Colleague(store, context, guid);
                return user == null ? Api.NotFound("User") : Api.Json(Views.User(store, store.Update(Store.Users, guid, u => u["roles"] = roles.DeepClone())));
            });

            app.MapPost(Paths.USER_BAN, (string guid, HttpContext context) => SetEnabled(store, context, guid, false));
            app.MapDelete(Paths.USER_BAN, (string guid, HttpContext context) => SetEnabled(store, context, guid, true));

            app.MapDelete(Paths.USER, (string guid, HttpContext context) =>
            {
                if (guid == Api.UserGuid(context))
                    return Api.Error(StatusCodes.Status409Conflict, "self", "An account cannot delete itself");
                return Colleague(store, context, guid) != null && store.Remove(Store.Users, guid) ? Api.Ok() : Api.NotFound("User");
            });

            // A new password, sent to the account's e-mail (kept on the server as "_password").
            app.MapPost(Paths.USER_RESET_PASSWORD, (string guid, HttpContext context) =>
                Colleague(store, context, guid) == null
                    ? Api.NotFound("User")
                    : Sent(store.Update(Store.Users, guid, u => u["_password"] = NewPassword()), "_password"));

            // {"email"}: a one-time code for that account (kept as "_otp"), sent by e-mail.
            app.MapPost(Paths.SUPPORT_RECOVERY_ACCOUNT, async (HttpRequest request) =>
            {
                var email = Store.Str((await Api.Body(request)) as JsonObject, "email");
                var user = store.FindBy(Store.Users, u => string.Equals(Store.Str(u, "email"), email, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                    return Api.Error(StatusCodes.Status404NotFound, "user_not_found", "No account has this e-mail");
                return Sent(store.Update(Store.Users, Store.Key(user), u => u["_otp"] = Random.Shared.Next(100000, 1000000).ToString()), "_otp");
            });

            // {"otp", "username", "password"}: the account of the code gets them (username at least
            // 4 characters and free).
            app.MapPut(Paths.SUPPORT_RECOVERY_PASSWORD, async (HttpRequest request) =>
            {
                var body = (await Api.Body(request))?.AsObject();
                var otp = Store.Str(body, "otp")?.Trim();
                var user = otp == null ? null : store.FindBy(Store.Users, u => Store.Str(u, "_otp") == otp);
                if (user == null)
                    return Api.Error(StatusCodes.Status400BadRequest, "invalid_otp", "The code is wrong or used");
                var username = Store.Str(body, "username")?.Trim();
                if (username == null || username.Length < 4 || store.FindBy(Store.Users, u => Store.Str(u, "username") == username && Store.Key(u) != Store.Key(user)) != null)
                    return Api.Error(StatusCodes.Status400BadRequest, "invalid_username", "The username is too short or taken");
                if (string.IsNullOrEmpty(Store.Str(body, "password")))
                    return Api.BadRequest("A password is required");
                store.Update(Store.Users, Store.Key(user), u =>
                {
                    u["username"] = username;
                    u["_password"] = Store.Str(body, "password");
                    u.Remove("_otp");
                    u.Remove("_login");
                });
                return Api.Ok();
            });
        }

        /// <summary>An account of the caller's company, or null.</summary>
        private static JsonObject Colleague(Store store, HttpContext context, string guid)
        {
            var user = store.Find(Store.Users, guid);
            return Store.Str(user, "company") == Store.Str(Access.User(store, context), "company") ? user : null;
        }

        private static IResult SetEnabled(Store store, HttpContext context, string guid, bool enabled)
        {
            if (Colleague(store, context, guid) == null)
                return Api.NotFound("User");
            if (guid == Api.UserGuid(context))
                return Api.Error(StatusCodes.Status409Conflict, "self", "An account cannot disable itself");
            return Api.Json(Views.User(store, store.Update(Store.Users, guid, u => u["enabled"] = enabled)));
        }

        /// <summary>"E-mails" what the server kept (a password, a code): printed, and the record keeps it.</summary>
        private static IResult Sent(JsonObject user, string field)
        {
            Console.WriteLine($"Server: e-mail to {Store.Str(user, "email")}: {field.TrimStart('_')} {Store.Str(user, field)}");
            return Api.Ok();
        }

        private static IResult SignUp(Store store, JsonObject body)
        {
            var challenge = (Store.Str(body, "challenge") ?? "").Split(':');
            var device = store.FindBy(Store.Devices, d => string.Equals(Store.Str(d, "code"), challenge[0].Trim(), StringComparison.OrdinalIgnoreCase));
            if (Store.Str(body, "challengeType") != "DEVICE_PIN" || device == null)
                return Api.Error(StatusCodes.Status404NotFound, "not_found", "No such device");
            if (challenge.Length != 2 || Store.Str(device, "_pin") != challenge[1].Trim())
                return Api.Error(StatusCodes.Status403Forbidden, "invalid_challenge", "Wrong PIN");
            // The new company claims the device after its first login: what the claim refuses is refused here.
            if (DeviceEndpoints.NotReclaimable(store, device) is { } refused)
                return refused;
            var email = Store.Str(body, "email");
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
                return Api.Error(StatusCodes.Status400BadRequest, "invalid_email", "An e-mail address is required");
            var username = Store.Str(body, "username")?.Trim();
            if (username == null || !System.Text.RegularExpressions.Regex.IsMatch(username, "^[A-Za-z0-9._-]{4,30}$")
                || store.FindBy(Store.Users, u => Store.Str(u, "username") == username || Store.Str(u, "_login") == username) != null)
                return Api.Error(StatusCodes.Status400BadRequest, "invalid_username", "The username is not valid or taken");
            if (store.FindBy(Store.Users, u => string.Equals(Store.Str(u, "email"), email, StringComparison.OrdinalIgnoreCase)) != null)
                return Api.Error(StatusCodes.Status409Conflict, "user_exists", "An account with this e-mail exists");
            var company = store.Add(Store.Companies, new JsonObject
            {
                ["customerOriented"] = true, ["name"] = Store.Str(body?["company"] as JsonObject, "name"), ["parentCustomerOriented"] = false,
                ["country"] = Store.Str(body?["company"] as JsonObject, "country")
            });
            var user = store.Add(Store.Users, new JsonObject
            {
                ["company"] = Store.Key(company), ["email"] = email, ["enabled"] = true, ["incompleteData"] = false, ["locale"] = Store.Str(body, "locale") ?? "en",
                ["name"] = Store.Str(body, "name"), ["surname"] = Store.Str(body, "surname"), ["phone"] = Store.Str(body, "phone"),
                ["privacyPolicyOK"] = body?["privacyPolicyOK"]?.GetValue<bool>() == true, ["termsOfServiceOK"] = body?["termsOfServiceOK"]?.GetValue<bool>() == true,
                ["termsOfServiceRequired"] = true, ["receiveEmailNotifications"] = body?["receiveEmailNotifications"]?.GetValue<bool>() == true,
                ["receivePushNotifications"] = body?["receivePushNotifications"]?.GetValue<bool>() == true, ["roles"] = new JsonArray("ROLE_CUSTOMER"),
                ["timezone"] = Store.Str(body, "timezone"), ["username"] = username, ["_password"] = Store.Str(body, "password")
            });
            return Api.Json(Views.User(store, user));
        }

        private static string NewPassword() => "Pw#" + Random.Shared.Next(100000, 1000000);
    }
}

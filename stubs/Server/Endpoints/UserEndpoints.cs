// Stand-in for the app's back-end: the users (v7/users/...).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Telneria.Server.Endpoints
{
    public static class UserEndpoints
    {
        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            app.MapGet(Paths.USER_CURRENT, (HttpContext context) =>
            {
                var user = store.Find(Store.Users, Api.UserGuid(context));
                return user == null ? Api.NotFound("User") : Api.Json(Views.User(store, user));
            });
        }
    }
}

// Stand-in for the app's back-end: media files (v7/media/...): equipment photos, their place,
// firmware images made and signed here, and the privacy policy and terms of service.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Telneria.Server.Endpoints
{
    public static class MediaEndpoints
    {
        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            app.MapGet(Paths.EQUIPMENT_PHOTOS, (string guid, HttpContext context) =>
                Api.List(store.Where(Store.Media, m => Store.Str(m, "_equipmentGuid") == guid)
                    .OrderByDescending(m => Store.Str(m, "UploadDate")).Select(m => (JsonNode)Photo(context.Request, m))));

            // A photo of the equipment: multipart "file".
            app.MapPost(Paths.EQUIPMENT_PHOTOS, async (string guid, HttpContext context) =>
            {
                if (store.Find(Store.Equipment, guid) == null)
                    return Api.NotFound("Equipment");
                if (!context.Request.HasFormContentType)
                    return Api.BadRequest("A multipart photo is expected");
                var file = (await context.Request.ReadFormAsync()).Files["file"];
                if (file == null)
                    return Api.BadRequest("No file");
                using var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                var user = Access.User(store, context);
                var now = Api.Iso(DateTimeOffset.Now);
                var media = store.Add(Store.Media, new JsonObject
                {
                    ["Date"] = now, ["UploadDate"] = now, ["Format"] = file.ContentType ?? "image/jpeg", ["Name"] = file.FileName,
                    ["Size"] = bytes.Length, ["UploadedBy"] = (Store.Str(user, "name") + " " + Store.Str(user, "surname")).Trim(), ["GeoPosition"] = null,
                    ["_equipmentGuid"] = guid, ["_data"] = Convert.ToBase64String(bytes.ToArray())
                });
                return Api.Json(Photo(context.Request, media));
            });

            app.MapGet(Paths.MEDIA, (string guid) =>
                store.Find(Store.Media, guid) is { } m
                    ? Results.Bytes(Convert.FromBase64String(Store.Str(m, "_data") ?? ""), Store.Str(m, "Format") ?? "application/octet-stream")
                    : Api.NotFound("Media"));

            // MetaData: {"geoPosition": {latitude, longitude, accuracy}}.
            app.MapPut(Paths.MEDIA_METADATA, async (string guid, HttpRequest request) =>
            {
                var body = await Api.Body(request);
                var media = store.Update(Store.Media, guid, m => m["GeoPosition"] = body?["geoPosition"]?.DeepClone());
                return media == null ? Api.NotFound("Media") : Api.Json(new JsonObject { ["geoPosition"] = media["GeoPosition"]?.DeepClone() });
            });

            // The documents the app shows in its web view, loaded with the token in their address.
            app.MapGet(Paths.PRIVACY_POLICY, () => Api.Html("Privacy policy",
                "Telneria keeps your account, your company's equipment and locations, the data its devices send and the positions your phone reports, to run the service.",
                "Your data is not sold; you may ask for it or for its deletion at any time."));
            app.MapGet(Paths.TERMS_OF_SERVICE, () => Api.Html("Terms of service",
                "Telneria is provided to monitor and manage the equipment of your company and of its customers.",
                "Devices may be claimed only with their PIN; a subscription's plan is paid as its order says."));

            // The image: the line "<type> <build>" and filler, signed (signForDevice: for that device) unless the
            // firmware holds its own "_signature" (one made with another key).
            app.MapGet(Paths.FIRMWARE_MEDIA, (string guid, HttpResponse response) =>
            {
                var firmware = store.Find(Store.Firmwares, guid);
                if (firmware == null)
                    return Api.NotFound("Firmware");
                var image = Signer.File(Store.Str(firmware, "typeAppname") + " " + firmware["build"], 16 * 1024);
                response.Headers[Signer.HEADER] = Store.Str(firmware, "_signature") ?? Signer.Sign(image);
                return Results.Bytes(image, "application/octet-stream", Store.Str(firmware, "version") + ".bin");
            });
        }

        /// <summary>The app's EquipmentPhoto: Link and Thumbnail are the file's full address.</summary>
        private static JsonObject Photo(HttpRequest request, JsonObject media)
        {
            var view = Store.Public(media);
            var href = $"{request.Scheme}://{request.Host}/v7/media/{Store.Key(media)}";
            view["Guid"] = Store.Key(media);
            view["Link"] = new JsonObject { ["Href"] = href };
            view["Thumbnail"] = new JsonObject { ["Href"] = href };
            view.Remove("guid");
            return view;
        }
    }
}

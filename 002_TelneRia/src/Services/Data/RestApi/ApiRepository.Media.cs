/*
 * Builds media addresses that carry the login token, lists and uploads equipment photos, replaces
 * media metadata, and sends calls to URLs the back-end describes for equipment sections. The photo
 * upload and the generic POST and PUT use ApiContentService with a body already made, while the
 * generic PATCH and DELETE go straight to ApiService. Before POST and PUT bodies are sent, Json
 * relabels them.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Telneria.Models.Api;
using Telneria.Models.Api.EquipmentModels;
using Telneria.Services.Data.RestApi.network;

namespace Telneria.Services.Data.RestApi
{
    public static partial class ApiRepository
    {
        #region Media

        /// <summary>The media file's address for an image to load: it carries the login's token.</summary>
        public static string GetMediaUri(string guid) => ApiService.AddUriToken(UriGenerator.GetMedia(guid));

        public static Task<ApiResponse<SimpleList<EquipmentPhoto>>> GetEquipmentPhotos(string guid) =>
            ApiService.Get<SimpleList<EquipmentPhoto>>(UriGenerator.GetEquipmentPhotosUrl(guid));

        /// <summary>Uploads a photo of the equipment (multipart "file"); the answer is the stored photo.</summary>
        public static Task<ApiResponse<EquipmentPhoto>> PostEquipmentPhoto(string guid, byte[] photo, string fileName)
        {
            var file = new ByteArrayContent(photo);
            // The type comes from the extension alone: "Shelf.PNG" lowercases to end in ".png" and
            // goes as image/png, while ".jpg" or any other name goes as image/jpeg.
            file.Headers.ContentType = new MediaTypeHeaderValue(fileName.ToLowerInvariant().EndsWith(".png") ? "image/png" : "image/jpeg");
            // The form part is named "file" and carries fileName as its file name.
            var content = new MultipartFormDataContent { { file, "file", fileName } };
            return ApiContentService.Send<EquipmentPhoto>(HttpMethod.Post, UriGenerator.GetEquipmentPhotosUrl(guid), content);
        }

        /// <summary>Replaces what is known of the media file (MetaData.ToHttpContent).</summary>
        public static Task<ApiResponse<object>> PutMediaMetadata(string guid, HttpContent metaData) =>
            ApiContentService.Send<object>(HttpMethod.Put, UriGenerator.GetMediaMetadataUrl(guid), metaData);

        #endregion

        #region Calls the back-end describes (equipment sections)

        /// <summary>
        /// Json runs first, so section text built as StringContent leaves as application/json.
        /// </summary>
        public static Task<ApiResponse<T>> GenericPost<T>(string url, HttpContent content) =>
            ApiContentService.Send<T>(HttpMethod.Post, url, Json(content));

        public static Task<ApiResponse<T>> GenericPut<T>(string url, HttpContent content) =>
            ApiContentService.Send<T>(HttpMethod.Put, url, Json(content));

        /// <summary>
        /// A JsonPatch is serialised by ApiService itself, so it needs no relabelling.
        /// </summary>
        public static Task<ApiResponse<T>> GenericPatch<T>(string url, JsonPatch patch) =>
            ApiService.Patch<T>(url, patch);

        public static Task<ApiResponse<T>> GenericDelete<T>(string url) =>
            ApiService.Delete<T>(url);

        /// <summary>The section bodies are JSON text made as StringContent (text/plain): say so.</summary>
        private static HttpContent Json(HttpContent content)
        {
            // Only text/plain StringContent changes. Multipart, JSON-labelled or unlabelled
            // content passes as it is, and a null body fails the type test and stays null.
            if (content is StringContent && content.Headers.ContentType?.MediaType == "text/plain")
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
            // This is the same object with its header changed in place.
            return content;
        }

        #endregion
    }
}

// Stand-in for the app's back-end: how it answers (JSON bodies, errors, lists) and who is calling.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Telneria.Server
{
    /// <summary>The answer shapes every endpoint uses.</summary>
    public static class Api
    {
        /// <summary>A JSON body with this status.</summary>
        public static IResult Json(JsonNode body, int status = StatusCodes.Status200OK) =>
            Results.Text(body?.ToJsonString() ?? "null", "application/json", Encoding.UTF8, status);

        /// <summary>Every error: the status and {"error": code, "message": text}.</summary>
        public static IResult Error(int status, string code, string message) =>
            Json(ErrorBody(code, message), status);

        public static JsonObject ErrorBody(string code, string message) =>
            new JsonObject { ["error"] = code, ["message"] = message };

        /// <summary>A short HTML document: its title as heading, then each paragraph.</summary>
        public static IResult Html(string title, params string[] paragraphs) =>
            Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head><body><h1>{WebUtility.HtmlEncode(title)}</h1>"
                            + string.Concat(paragraphs.Select(p => "<p>" + WebUtility.HtmlEncode(p) + "</p>")) + "</body></html>", "text/html", Encoding.UTF8);

        public static IResult NotFound(string what) => Error(StatusCodes.Status404NotFound, "not_found", what + " not found");

        public static IResult BadRequest(string message) => Error(StatusCodes.Status400BadRequest, "bad_request", message);

        /// <summary>{"list": [...]}.</summary>
        public static IResult List(IEnumerable<JsonNode> items) =>
            Json(new JsonObject { ["list"] = new JsonArray(items.ToArray()) });

        /// <summary>
        /// One page of items, chosen by the query's offset (default 0) and limit (default all):
        /// {"list", "count": items in the page, "total": all items, "links": {"next": address}}.
        /// links.next (the app's PagingLinks.next, a string) is there only when more items follow:
        /// the address of the next page.
        /// </summary>
        public static IResult Page(HttpRequest request, IReadOnlyList<JsonNode> items)
        {
            int offset = Math.Max(0, Int(request, "offset") ?? 0);
            int limit = Math.Max(0, Int(request, "limit") ?? items.Count);
            var page = items.Skip(offset).Take(limit).ToArray();
            var links = new JsonObject();
            if (offset + page.Length < items.Count)
            {
                var query = request.Query.Where(q => q.Key != "offset")
                    .SelectMany(q => q.Value.Select(v => Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(v ?? "")))
                    .Append("offset=" + (offset + page.Length));
                links["next"] = request.Path + "?" + string.Join("&", query);
            }
            return Json(new JsonObject
            {
                ["list"] = new JsonArray(page),
                ["count"] = page.Length,
                ["total"] = items.Count,
                ["links"] = links
            });
        }

        /// <summary>The JSON body of the request (null when empty).</summary>
        public static async Task<JsonNode> Body(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
        }

        /// <summary>A query parameter, or null when it is missing or empty.</summary>
        public static string Query(HttpRequest request, string name) =>
            request.Query[name].FirstOrDefault() is { Length: > 0 } v ? v : null;

        /// <summary>A bool query parameter ("true"/"True"), or null.</summary>
        public static bool? Bool(HttpRequest request, string name) =>
            bool.TryParse(Query(request, name), out var b) ? b : null;

        public static double? Double(HttpRequest request, string name) =>
            double.TryParse(Query(request, name), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;

        /// <summary>
        /// An ISO 8601 date, also when the app sent it unescaped in a query (its '+' then reads as
        /// ' '); null when missing or not a date.
        /// </summary>
        public static DateTimeOffset? Date(string text) =>
            DateTimeOffset.TryParse(text?.Trim().Replace(' ', '+'), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var d) ? d : null;

        /// <summary>A date as the app's models carry it: "2026-01-12T09:30:00+01:00".</summary>
        public static string Iso(DateTimeOffset date) => date.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);

        public static IResult Ok() => Json(new JsonObject());

        /// <summary>An integer query parameter, or null when it is missing or not a number.</summary>
        public static int? Int(HttpRequest request, string name) =>
            int.TryParse(request.Query[name].FirstOrDefault(), out var n) ? n : null;

        /// <summary>The guid of the user whose token authorised this /v7 call (set by ServerHost).</summary>
        public static string UserGuid(HttpContext context) => context.Items[UserGuidKey] as string;

        internal const string UserGuidKey = "Telneria.Server.UserGuid";
    }
}

// Stand-in for the app's back-end: alarms (v7/alarms/..., an equipment's alarms, stored alarm
// filters) and their work orders.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Telneria.Server.Endpoints
{
    public static class AlarmEndpoints
    {
        /// <summary>The app's Note.NOTE_ACTION_GUID: an activity that is a plain note.</summary>
        public const string NOTE_ACTION = "5b8e6f4c-1d2a-4c3b-9e7f-0a1b2c3d4e5f";

        // statusCode: 0 open, 1 worked on (work order), 2 recently closed, 3 closed.
        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            app.MapGet(Paths.ALARM_TYPES, () => Api.List(store.All(Store.AlarmTypes).Select(Store.Public)));

            app.MapPost(Paths.ALARMS_FILTERS, async (HttpRequest request) =>
                Api.Json(LocationEndpoints.StoreFilter(store, "alarms", await Api.Body(request))));

            // The equipment's alarms open now or closed in the last day.
            app.MapGet(Paths.EQUIPMENT_ALARMS_NOW, (string guid, HttpRequest request) =>
            {
                var since = DateTimeOffset.Now.AddDays(-1);
                return Api.Page(request, store.Where(Store.Alarms, a => Store.Str(a, "equipmentGuid") == guid
                        && (Api.Date(Store.Str(a, "closureDate")) is not { } closed || closed >= since))
                    .OrderByDescending(a => Api.Date(Store.Str(a, "lastSignalDate"))).Select(a => (JsonNode)Views.Alarm(store, a)).ToList());
            });

            // The stored filter (beginDate, endDate, severityList, statuses) chooses; newest first.
            app.MapGet(Paths.EQUIPMENT_ALARMS, (string guid, HttpRequest request) =>
            {
                var filter = store.Find(Store.Filters, Api.Query(request, "filterGuid") ?? "");
                var begin = Api.Date(Store.Str(filter, "beginDate"));
                var end = Api.Date(Store.Str(filter, "endDate"));
                var severities = (filter?["severityList"] as JsonArray)?.Select(s => (string)s).ToList();
                var statuses = (filter?["statuses"] as JsonArray)?.Select(s => s.ToString()).ToList();
                var alarms = store.Where(Store.Alarms, a =>
                {
                    var last = Api.Date(Store.Str(a, "lastSignalDate"));
                    return Store.Str(a, "equipmentGuid") == guid && (begin == null || last >= begin) && (end == null || last <= end)
                           && (severities == null || severities.Count == 0 || severities.Contains(Store.Str(store.Find(Store.AlarmTypes, Store.Str(a, "type")), "severity")))
                           && (statuses == null || statuses.Count == 0 || statuses.Contains(Store.Str(a, "statusCode")));
                });
                return Api.Page(request, alarms.OrderByDescending(a => Api.Date(Store.Str(a, "lastSignalDate"))).Select(a => (JsonNode)Views.Alarm(store, a)).ToList());
            });

            app.MapGet(Paths.ALARMS_GUID, (string guid) =>
                store.Find(Store.Alarms, guid) is { } a ? Api.Json(Views.Alarm(store, a)) : Api.NotFound("Alarm"));

            // Closes an open alarm; notes become a note of its work order; closeAsFalse: ignored
            // (a false alarm).
            app.MapDelete(Paths.ALARM_ACTIVE, (string guid, HttpContext context) =>
            {
                var alarm = store.Find(Store.Alarms, guid);
                if (alarm == null)
                    return Api.NotFound("Alarm");
                if (Store.Str(alarm, "closureDate") != null || alarm["closable"]?.GetValue<bool>() != true)
                    return Api.Error(StatusCodes.Status409Conflict, "alarm_not_closable", "The alarm is not open or cannot be closed");
                var notes = Api.Query(context.Request, "notes");
                var ignored = Api.Bool(context.Request, "closeAsFalse") == true;
                store.Update(Store.Alarms, guid, a =>
                {
                    a["closureDate"] = Api.Iso(DateTimeOffset.Now);
                    a["statusCode"] = "2";
                    a["_closedAsFalse"] = ignored;
                    if (notes != null)
                        WorkOrder(a, true)["activities"].AsArray().Add(Note(store, context, notes));
                });
                return Api.Ok();
            });

            // Opens the alarm's work order (the alarm is then worked on) with an optional note.
            app.MapPost(Paths.ALARM_WORKORDER, async (string guid, HttpContext context) =>
            {
                var note = Store.Str((await Api.Body(context.Request)) as JsonObject, "note");
                var alarm = store.Update(Store.Alarms, guid, a =>
                {
                    var order = WorkOrder(a, false);
                    order["dummy"] = false;
                    if (!string.IsNullOrWhiteSpace(note))
                        order["activities"].AsArray().Add(Note(store, context, note));
                    if (Store.Str(a, "closureDate") == null)
                        a["statusCode"] = "1";
                });
                return alarm == null ? Api.NotFound("Alarm") : Api.Json(alarm["workOrder"]?.DeepClone());
            });

            // "/activities/-" with a text adds a note by the caller.
            app.MapPatch(Paths.ALARM_WORKORDER, async (string guid, HttpContext context) =>
            {
                var operations = await Api.Body(context.Request);
                foreach (var op in operations?.AsArray() ?? new JsonArray())
                    if (op["value"] is JsonValue v && v.TryGetValue(out string text) && ((string)op["path"]).StartsWith("/activities"))
                        op["value"] = Note(store, context, text);
                var alarm = store.Find(Store.Alarms, guid);
                if (alarm?["workOrder"] is not JsonObject)
                    return Api.NotFound("Work order");
                JsonPatch.Apply(alarm["workOrder"], operations);
                store.Update(Store.Alarms, guid, a => a["workOrder"] = alarm["workOrder"].DeepClone());
                return Api.Json(alarm["workOrder"].DeepClone());
            });
        }

        /// <summary>The alarm's work order, made (dummy: only for notes) when it has none.</summary>
        private static JsonObject WorkOrder(JsonObject alarm, bool dummy)
        {
            if (alarm["workOrder"] is not JsonObject)
                alarm["workOrder"] = new JsonObject { ["guid"] = Guid.NewGuid().ToString(), ["dummy"] = dummy, ["activities"] = new JsonArray() };
            return alarm["workOrder"].AsObject();
        }

        private static JsonObject Note(Store store, HttpContext context, string text)
        {
            var user = Access.User(store, context);
            return new JsonObject
            {
                ["guid"] = Guid.NewGuid().ToString(), ["typeGuid"] = NOTE_ACTION, ["note"] = text,
                ["author"] = (Store.Str(user, "name") + " " + Store.Str(user, "surname")).Trim(), ["date"] = Api.Iso(DateTimeOffset.Now)
            };
        }
    }
}

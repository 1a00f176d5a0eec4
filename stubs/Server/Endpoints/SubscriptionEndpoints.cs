// Stand-in for the app's back-end: subscriptions to its services (v7/services/...) and each
// device's service instance with its plan, and the invoice of a plan's last billing. Trials start
// when asked; a paid plan stays REQUESTED (nothing is paid here) unless a test changes the store.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Telneria.Server.Endpoints
{
    public static class SubscriptionEndpoints
    {
        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            // Each service with the counts of the caller's company's instances.
            app.MapGet(Paths.SUBSCRIPTIONS_SERVICES, (HttpContext context) =>
                Api.Json(new JsonArray(store.All(Store.Subscriptions).Select(s => (JsonNode)Subscription(store, context, s)).ToArray())));

            // instanceState ACTIVE/INACTIVE/OVERDUE/EXPIRED, trialState AVAILABLE/ACTIVE/UNAVAILABLE,
            // partialDeviceCode, expiringBy (a date).
            app.MapGet(Paths.SUBSCRIPTIONS_SERVICE, (string productCode, HttpContext context) =>
            {
                var subscription = store.FindBy(Store.Subscriptions, s => Store.Str(s, "productCode") == productCode);
                if (subscription == null)
                    return Api.NotFound("Service");
                var q = context.Request;
                var state = Api.Query(q, "instanceState");
                var trial = Api.Query(q, "trialState");
                var code = Api.Query(q, "partialDeviceCode")?.ToLowerInvariant();
                var expiring = Api.Date(Api.Query(q, "expiringBy"));
                var instances = Instances(store, context, productCode).Select(i => Instance(store, i, q)).Where(i =>
                {
                    var status = Store.Str(i["plan"] as JsonObject, "status");
                    var isTrial = i["plan"]?["planDefinition"]?["trial"]?.GetValue<bool>() == true;
                    var trialOffered = (i["planOptions"] as JsonArray)?.Any(o => o["trial"]?.GetValue<bool>() == true) == true;
                    return (state == null || state switch { "ACTIVE" => status is "ACTIVE" or "CANCELLED", "INACTIVE" => status == null, _ => status == state })
                           && (trial == null || trial switch { "AVAILABLE" => trialOffered, "ACTIVE" => isTrial && status == "ACTIVE", _ => !trialOffered })
                           && (code == null || Store.Str(i, "entityName")?.ToLowerInvariant().Contains(code) == true)
                           && (expiring == null || Api.Date(Store.Str(i["plan"] as JsonObject, "endDate")) <= expiring);
                });
                return Api.Json(new JsonObject
                {
                    ["conatainer"] = Subscription(store, context, subscription),
                    ["productInstances"] = new JsonArray(instances.Cast<JsonNode>().ToArray())
                });
            });

            // {plan, serviceInstanceGuids}: a trial starts now for 30 days; another plan is requested.
            app.MapPost(Paths.SUBSCRIPTIONS_SERVICE_ACTIVATE, async (string productCode, HttpRequest request) =>
            {
                var body = (await Api.Body(request))?.AsObject();
                var option = store.FindBy(Store.Plans, p => Store.Str(p, "name") == Store.Str(body, "plan"));
                if (option == null)
                    return Api.BadRequest("Unknown plan: " + Store.Str(body, "plan"));
                var trial = option["trial"]?.GetValue<bool>() == true;
                var now = DateTimeOffset.Now;
                foreach (var guid in Guids(body))
                    if (store.Update(Store.ServiceInstances, guid, i => i["plan"] = new JsonObject
                        {
                            ["cancelable"] = true, ["paymentMethod"] = trial ? "NONE" : "PAID", ["plan"] = Store.Str(option, "name"),
                            ["planDefinition"] = Store.Str(option, "name"), ["status"] = trial ? "ACTIVE" : "REQUESTED", ["subscriptionDate"] = Api.Iso(now),
                            ["lastBilling"] = trial ? null : Api.Iso(now), ["endDate"] = trial ? Api.Iso(now.AddDays(30)) : null,
                            ["manage"] = trial ? null : new JsonObject { ["cartId"] = "cart-" + guid[..8], ["cartType"] = "WEB", ["cartUrl"] = "https://shop.example/cart/" + guid[..8], ["invoiceUrl"] = null, ["manageText"] = null, ["manageUrl"] = null }
                        }) == null)
                        return Api.NotFound("Service instance " + guid);
                return Api.Json(new JsonObject
                {
                    ["success"] = true, ["message"] = trial ? "Trial started" : "Order requested",
                    ["cartId"] = trial ? null : "cart-" + productCode.ToLowerInvariant(), ["cartType"] = trial ? null : "WEB",
                    ["cartUrl"] = trial ? null : "https://shop.example/cart/" + productCode.ToLowerInvariant()
                });
            });

            // {plan, serviceInstanceGuids}: their plans end at their end date (CANCELLED).
            app.MapPost(Paths.SUBSCRIPTIONS_SERVICE_CANCEL, async (string productCode, HttpRequest request) =>
            {
                var body = (await Api.Body(request))?.AsObject();
                int canceled = 0, errors = 0;
                foreach (var guid in Guids(body))
                {
                    var done = store.Update(Store.ServiceInstances, guid, i =>
                    {
                        if (i["plan"] is JsonObject plan && plan["cancelable"]?.GetValue<bool>() == true)
                            plan["status"] = "CANCELLED";
                    });
                    if (Store.Str(done?["plan"] as JsonObject, "status") == "CANCELLED") canceled++; else errors++;
                }
                return Api.Json(new JsonObject { ["guid"] = Guid.NewGuid().ToString(), ["ongoingServiceInstanceCancellations"] = 0, ["serviceInstancesCanceled"] = canceled, ["errors"] = errors });
            });

            foreach (var path in new[] { Paths.SUBSCRIPTIONS_DEVICES_PLANS, Paths.SUBSCRIPTIONS_SERVICE_PLANS })
                app.MapGet(path, (string guid, HttpRequest request) =>
                    store.FindBy(Store.ServiceInstances, i => Store.Str(i, "_device") == guid) is { } i ? Api.Json(Instance(store, i, request)) : Api.NotFound("Service of the device"));

            // The invoice of a plan's last billing, opened in the phone's browser (no token).
            app.MapGet(INVOICE, (string guid) =>
            {
                var instance = store.Find(Store.ServiceInstances, guid);
                if (instance?["plan"]?["billingLast"] is not JsonObject billing)
                    return Api.NotFound("Invoice");
                return Api.Html("Invoice", $"{Store.Str(instance, "productName")} of {Store.Str(instance, "entityName")}, plan {Store.Str(instance["plan"].AsObject(), "plan")}",
                    $"Billed on {Store.Str(billing, "date")}: {Store.Str(billing, "priceDisplay")}");
            });
        }

        private const string INVOICE = "/invoices/{guid}";

        private static string[] Guids(JsonObject body) => (body?["serviceInstanceGuids"] as JsonArray)?.Select(g => (string)g).ToArray() ?? Array.Empty<string>();

        /// <summary>The instances of the devices the caller's company owns.</summary>
        private static System.Collections.Generic.List<JsonObject> Instances(Store store, HttpContext context, string productCode)
        {
            var company = Store.Key(Access.Company(store, context));
            return store.Where(Store.ServiceInstances, i => Store.Str(i, "productCode") == productCode
                && Store.Str(store.Find(Store.Devices, Store.Str(i, "_device")), "dataOwnerGuid") == company);
        }

        /// <summary>
        /// The app's ServiceInstance: the plan's definition put in; planOptions the plans it may
        /// take (the trial only while it never had a plan). A plan billed has the invoice of its last
        /// billing (manage.invoiceUrl).
        /// </summary>
        private static JsonObject Instance(Store store, JsonObject instance, HttpRequest request)
        {
            var view = Store.Public(instance);
            if (view["plan"] is JsonObject plan)
            {
                plan["planDefinition"] = Store.Public(store.FindBy(Store.Plans, p => Store.Str(p, "name") == Store.Str(plan, "planDefinition")));
                if (plan["billingLast"] != null)
                    ((JsonObject)(plan["manage"] ??= new JsonObject()))["invoiceUrl"] = $"{request.Scheme}://{request.Host}" + INVOICE.Replace("{guid}", Store.Key(instance));
            }
            view["planOptions"] = new JsonArray(store.All(Store.Plans).Where(p => view["plan"] == null || p["trial"]?.GetValue<bool>() != true)
                .Select(p => (JsonNode)Store.Public(p)).ToArray());
            // A trial offered now ends 30 days from now.
            foreach (var option in view["planOptions"].AsArray().Where(o => o["trial"]?.GetValue<bool>() == true))
                option["endsOn"] ??= Api.Iso(DateTimeOffset.Now.AddDays(30));
            return view;
        }

        private static JsonObject Subscription(Store store, HttpContext context, JsonObject subscription)
        {
            var instances = Instances(store, context, Store.Str(subscription, "productCode")).Select(i => i["plan"] as JsonObject).ToList();
            var view = Store.Public(subscription);
            view["numberOfValidProducts"] = instances.Count(p => Store.Str(p, "status") is "ACTIVE" or "CANCELLED");
            view["numberOfExpiredProducts"] = instances.Count(p => Store.Str(p, "status") is "EXPIRED" or "OVERDUE");
            view["numberOfTrialProducts"] = instances.Count(p => Store.Str(p, "status") == "ACTIVE" && Store.Str(p, "planDefinition") == "TRIAL");
            view["numberOfNewProducts"] = instances.Count(p => p == null);
            return view;
        }
    }
}

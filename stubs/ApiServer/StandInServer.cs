// Stand-in for the app's servers: starts the stand-in server on 127.0.0.1 and maps its endpoints: the app API
// (GET api/mobileappv2/..., keyed by itxAppId, with the apiVersion header rules), the content GraphQL POST, the DVLA
// vehicle enquiry POST, the learner-drivers RSS feed and the static news page. Tests run it in-process through
// StandInServer.StartAsync.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace ApiServer;

/// <summary>A started stand-in server: its base address ("http://127.0.0.1:41234/") and its in-memory store.</summary>
public sealed class RunningServer : IAsyncDisposable, IDisposable
{
    readonly WebApplication app;
    bool stopped;

    internal RunningServer(WebApplication app, Store store, string baseAddress) => (this.app, Store, BaseAddress) = (app, store, baseAddress);

    public string BaseAddress { get; }
    public Store Store { get; }

    public async Task StopAsync()
    {
        if (stopped) return;
        stopped = true;
        await app.StopAsync();
    }

    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        await StopAsync();
        await app.DisposeAsync();
    }

    public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();
}

public static class StandInServer
{
    public const string DefaultUrl = "http://127.0.0.1:5080";
    static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>Loads the data (default: sample-data.json beside the program) and starts listening on 127.0.0.1 at the
    /// url's port (0 picks a free one). Only the port of the url is used.</summary>
    public static async Task<RunningServer> StartAsync(string url = "http://127.0.0.1:0", string dataFile = null)
    {
        var store = Store.Load(dataFile ?? Path.Combine(AppContext.BaseDirectory, "sample-data.json"));
        var portMatch = Regex.Match(url.Split(';')[0].Trim(), @":(\d+)/?$");
        var port = portMatch.Success ? int.Parse(portMatch.Groups[1].Value, CultureInfo.InvariantCulture) : 80;

        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        MapAppApi(app, store);
        MapOthers(app, store);
        await app.StartAsync();

        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        return new RunningServer(app, store, address.TrimEnd('/') + "/");
    }

    static IResult Json(object body, int status = 200) => Results.Json(body, JsonOptions, statusCode: status);
    static IResult Send(Reply reply) => Json(reply.Body, reply.Status);
    static string Q(HttpContext c, string key) => c.Request.Query[key].ToString();
    static Account Acc(HttpContext c) => (Account)c.Items["account"];
    static string Html(string text) => (text ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
    static bool Flag(string text, bool fallback) => bool.TryParse(text, out var b) ? b : fallback;

    static bool TryDay(string text, out DateTime? day)
    {
        day = null;
        if (string.IsNullOrEmpty(text)) return true;
        if (!DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return false;
        day = d;
        return true;
    }

    static void MapAppApi(WebApplication app, Store store)
    {
        // Every app call: a client below the minimum API version gets 303 (no body); an unknown itxAppId gets 410
        // (register and verify take none); a client below the current version gets 302 with the normal body.
        app.Use(async (c, next) =>
        {
            if (!c.Request.Path.StartsWithSegments("/api/mobileappv2", StringComparison.OrdinalIgnoreCase, out var rest))
            {
                await next();
                return;
            }
            var version = Store.ParseVersion(c.Request.Headers["apiVersion"].ToString());
            if (version != null && version < Store.ParseVersion(store.MinimumApiVersion))
            {
                c.Response.StatusCode = 303;
                return;
            }
            var name = rest.Value?.Trim('/').ToLowerInvariant();
            if (name is not ("register" or "verify"))
            {
                var account = store.FindByToken(Q(c, "itxAppId"));
                if (account == null)
                {
                    await Json("Unknown itxAppId", 410).ExecuteAsync(c);
                    return;
                }
                c.Items["account"] = account;
            }
            if (version != null && version < Store.ParseVersion(store.CurrentApiVersion))
                c.Response.OnStarting(() =>
                {
                    if (c.Response.StatusCode == 200) c.Response.StatusCode = 302;
                    return Task.CompletedTask;
                });
            await next();
        });

        var api = app.MapGroup("/api/mobileappv2");

        api.MapGet("/register", (HttpContext c) =>
            Send(store.Register(Q(c, "surname"), Q(c, "email"), Q(c, "registrationNumber"), Flag(Q(c, "isPolicyHolder"), true))));
        api.MapGet("/verify", (HttpContext c) =>
            Send(store.Verify(Q(c, "surname"), Q(c, "email"), Q(c, "registrationNumber"), Q(c, "code"))));
        api.MapGet("/logout", (HttpContext c) =>
        {
            store.RecordLogout(Acc(c));
            return Json("Logged out");
        });
        api.MapGet("/page", (HttpContext c) =>
        {
            store.LogPage(Acc(c), Q(c, "pageName"));
            return Results.Ok();
        });

        api.MapGet("/scores", (HttpContext c) => Json(store.Scores(Acc(c), null)));
        api.MapGet("/score", (HttpContext c) =>
            TryDay(Q(c, "startDate"), out var day) && day != null ? Json(store.Scores(Acc(c), day)) : Json("startDate must be yyyy-MM-dd", 400));
        api.MapGet("/mileages", (HttpContext c) => Json(store.Mileages(Acc(c), null)));
        api.MapGet("/mileage", (HttpContext c) =>
            TryDay(Q(c, "startdate"), out var day) && day != null ? Json(store.Mileages(Acc(c), day)) : Json("startdate must be yyyy-MM-dd", 400));

        api.MapGet("/journeys", (HttpContext c) =>
        {
            var text = Q(c, "days");
            var days = 7;
            if (text != "" && (!int.TryParse(text, out days) || days < 1)) return Json("days must be a positive number", 400);
            return Json(store.Journeys(Acc(c), days));
        });
        api.MapGet("/journey", (HttpContext c) =>
            store.JourneyParts(Acc(c), Q(c, "journeyId"), Q(c, "boxId")) is JsonObject parts ? Json(parts) : Json("Journey not found", 404));

        foreach (var kind in new[] { "notifications", "email", "sms" })
            api.MapGet("/" + kind, (HttpContext c) =>
            {
                DateTimeOffset? from = null;
                var text = Q(c, "fromdate");
                if (text != "")
                {
                    if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var utc))
                        return Json("fromdate must be yyyy-MM-ddTHH:mm:ss (UTC)", 400);
                    from = new DateTimeOffset(utc, TimeSpan.Zero);
                }
                return Json(store.Messages(Acc(c), kind, from));
            });

        api.MapGet("/statistics", (HttpContext c) => store.Statistics(Acc(c)) is JsonNode stats ? Json(stats) : Json("No statistics yet", 404));
        api.MapGet("/battery", (HttpContext c) => store.Battery(Acc(c)) is object battery ? Json(battery) : Json("No battery reading yet", 404));
        api.MapGet("/contacts", (HttpContext c) => store.Contacts(Acc(c)) is JsonNode contacts ? Json(contacts) : Json("No contacts for this branch", 404));

        api.MapGet("/friends", (HttpContext c) => Json(store.FriendGroups(Acc(c))));
        api.MapGet("/referfriend", (HttpContext c) => Send(store.ReferFriend(Acc(c), Q(c, "surname"), Q(c, "mobile"), Q(c, "firstName"),
            Flag(Q(c, "isLearner"), true), Flag(Q(c, "isExisting"), false))));
        api.MapGet("/removefriend", (HttpContext c) => Send(store.RemoveFriend(Acc(c), Q(c, "surname"), Q(c, "mobile"))));

        api.MapGet("/terms", (HttpContext c) => Json(store.Terms(Acc(c))));
        api.MapGet("/latestterms", (HttpContext c) => Json(store.LatestTerms()));
        api.MapGet("/sign", (HttpContext c) => Send(store.Sign(Acc(c), Q(c, "termsName"), Q(c, "termsVersion"), Q(c, "signedDate"))));
    }

    static void MapOthers(WebApplication app, Store store)
    {
        // Content server: GraphQL text in, {"data":{"<field or alias>":[...]}} out.
        app.MapPost("/api/graphql", async (HttpRequest request) =>
        {
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            try
            {
                var data = new JsonObject();
                foreach (var field in GraphQL.Parse(text))
                {
                    var items = store.Content(field.Name) ?? throw new FormatException($"Unknown field '{field.Name}' on type 'Query'");
                    data[field.Key] = GraphQL.Project(items, field);
                }
                return Json(new JsonObject { ["data"] = data });
            }
            catch (FormatException e)
            {
                return Json(new JsonObject { ["errors"] = new JsonArray(new JsonObject { ["message"] = e.Message }) }, 400);
            }
        });

        // DVLA vehicle enquiry service.
        app.MapPost("/vehicle-enquiry/v1/vehicles", async (HttpRequest request) =>
        {
            static IResult Error(int status, string title, string detail) => Json(new
            {
                errors = new[] { new { status = status.ToString(CultureInfo.InvariantCulture), code = status.ToString(CultureInfo.InvariantCulture), title, detail } },
            }, status);

            // Any non-blank x-api-key passes in this stub, whereas the real DVLA vehicle enquiry
            // service also refuses a key it did not issue.
            if (string.IsNullOrWhiteSpace(request.Headers["x-api-key"].ToString()))
                return Json(new { message = "Forbidden" }, 403);
            string registration = null;
            try
            {
                using var body = await JsonDocument.ParseAsync(request.Body);
                if (body.RootElement.ValueKind == JsonValueKind.Object && body.RootElement.TryGetProperty("registrationNumber", out var reg) && reg.ValueKind == JsonValueKind.String)
                    registration = reg.GetString();
            }
            catch (JsonException) { }
            var plate = (registration ?? "").Replace(" ", "").ToUpperInvariant();
            if (!Regex.IsMatch(plate, "^[A-Z0-9]{2,7}$"))
                return Error(400, "Bad Request", "Invalid format for field - vehicle registration number");
            return store.Vehicle(plate) is JsonNode vehicle ? Json(vehicle) : Error(404, "Vehicle Not Found", "Record for vehicle not found");
        });

        // Learner-drivers RSS 2.0 feed (served uncompressed).
        app.MapGet("/learner-drivers/feed", () =>
        {
            XNamespace dc = "http://purl.org/dc/elements/1.1/";
            var items = store.FeedItems.Select(i => new XElement("item",
                new XElement("title", (string)i["Title"]),
                new XElement("link", (string)i["Link"]),
                new XElement("pubDate", Store.When(i["Published"]).ToUniversalTime().ToString("r", CultureInfo.InvariantCulture)),
                new XElement(dc + "creator", new XCData((string)i["Creator"])),
                new XElement("guid", new XAttribute("isPermaLink", "true"), (string)i["Link"]),
                new XElement("description", new XCData($"<img src=\"{i["Image"]}\" alt=\"\" width=\"300\" height=\"200\" /><p>{Html((string)i["Text"])}</p>"))));
            var rss = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                new XElement("rss", new XAttribute("version", "2.0"), new XAttribute(XNamespace.Xmlns + "dc", dc),
                    new XElement("channel",
                        new XElement("title", "Learner drivers"),
                        new XElement("link", "https://www.insurer.example/learner-drivers/"),
                        new XElement("description", "News and tips for learner drivers"),
                        new XElement("language", "en-GB"),
                        items)));
            return Results.Text(rss.Declaration + "\n" + rss.ToString(), "application/rss+xml; charset=utf-8", Encoding.UTF8);
        });

        // Static news page shown in the app's News web view.
        app.MapGet("/staticpages/fluxnews.html", () =>
        {
            var html = new StringBuilder("<!DOCTYPE html>\n<html lang=\"en-GB\"><head><meta charset=\"utf-8\" />" +
                "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\" /><title>News</title></head>\n<body>\n<h1>News</h1>\n");
            foreach (var item in store.NewsItems)
            {
                string Enc(string key) => Html((string)item[key]);
                html.Append($"<article id=\"{Enc("Id")}\">\n<h2>{Enc("Title")}</h2>\n" +
                    $"<p><small>{Store.When(item["Published"]).ToString("d MMMM yyyy", CultureInfo.InvariantCulture)}</small></p>\n" +
                    $"<p>{Enc("Body")}</p>\n<p><a href=\"{Enc("Link")}\">{Enc("LinkText")}</a></p>\n</article>\n");
            }
            return Results.Content(html.Append("</body>\n</html>\n").ToString(), "text/html; charset=utf-8", Encoding.UTF8);
        });
    }
}

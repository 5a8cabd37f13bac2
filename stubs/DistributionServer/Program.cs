// Stand-in for the vendor's distribution server. Start it with
//   dotnet run --project stubs/DistributionServer -- --urls http://127.0.0.1:5080
// POST /api gives temporary links (GetSimpleLink) and takes statistics (AddEventLogMessage),
// GET /ip answers the caller's address, GET and HEAD /files/<container>/<path> serve data/.
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();

var linkGeneratorKey = app.Configuration["LinkGeneratorKey"];
var dataFolder = Path.Combine(app.Environment.ContentRootPath, app.Configuration["DataFolder"] ?? "data");
var statisticsLog = Path.Combine(app.Environment.ContentRootPath, app.Configuration["StatisticsLog"] ?? "statistics.log");

app.MapPost("/api", async (HttpRequest request) =>
{
    var body = await JsonNode.ParseAsync(request.Body);

    if ((string?)body?["handlerName"] == "GetSimpleLink")
    {
        var parameters = body["parameters"];
        if ((string?)parameters?["secret"] != linkGeneratorKey)
            return Results.StatusCode(StatusCodes.Status403Forbidden);

        var link = $"{request.Scheme}://{request.Host}/files/{parameters?["container"]}/{parameters?["path"]}";
        return Results.Json(new { value = link });
    }

    if ((string?)body?["cmd"] == "AddEventLogMessage")
    {
        await File.AppendAllTextAsync(statisticsLog, body["value"]?.ToJsonString() + Environment.NewLine);
        return Results.Ok();
    }

    return Results.BadRequest();
});

app.MapGet("/ip", (HttpContext context) => context.Connection.RemoteIpAddress?.ToString() ?? "");

app.MapMethods("/files/{container}/{**path}", new[] { HttpMethods.Get, HttpMethods.Head }, (string container, string path) =>
{
    var file = Path.Combine(dataFolder, container, path);
    return File.Exists(file) ? Results.File(file, "application/octet-stream") : Results.NotFound();
});

app.Run();

// Stand-in for the NormeTia backend API (sync and uploads), run on this machine in place of the
// real backend. It serves the tables of seed.json and answers SyncService's requests from them:
// the header counts each table's rows changed since its last request date, a page returns the rows
// above MinPkId changed within the request's date window. Uploaded batches are kept in memory and
// appended to <kind>.jsonl in the data folder (NORMETIA_BACKEND_DATA); uploaded trail comments
// become TrailUserCommentEntity rows that later syncs serve.
// Start: dotnet run --project stubs/NormeTia.Backend [--urls http://127.0.0.1:5080]
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null)
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var dataDir = Environment.GetEnvironmentVariable("NORMETIA_BACKEND_DATA") ?? Path.Combine(Path.GetTempPath(), "normetia-backend");
Directory.CreateDirectory(dataDir);
var commentsFile = Path.Combine(dataDir, "TrailUserCommentEntity.jsonl");

var tables = new Dictionary<string, List<JsonObject>>();
foreach (var (name, node) in JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject())
    if (node is JsonArray rows)
        tables[name] = rows.Select(r => r.AsObject()).ToList();
if (File.Exists(commentsFile))
    tables["TrailUserCommentEntity"].AddRange(File.ReadLines(commentsFile).Select(l => JsonNode.Parse(l).AsObject()));
var uploads = new Dictionary<string, List<JsonNode>> { ["usercomments"] = new(), ["trailusercomments"] = new(), ["geofenceevents"] = new(), ["userevents"] = new() };
var gate = new object();

List<JsonObject> Rows(string table) => tables.TryGetValue(table ?? "", out var rows) ? rows : new List<JsonObject>();
int Id(JsonObject row) => (int)row["PkId"];
DateTimeOffset Date(JsonNode value) => DateTimeOffset.Parse((string)value, CultureInfo.InvariantCulture);
// A row changes when it is created and each time it is updated.
DateTimeOffset Changed(JsonObject row) => row["UpdatedAt"] is JsonNode u && Date(u) > Date(row["CreatedAt"]) ? Date(u) : Date(row["CreatedAt"]);

app.MapPost("api/sync/header", (HeaderRequest request) =>
{
    lock (gate)
    {
        var counts = request.SyncRequestTables.Select(t => new { t.TableName, ChangeCount = Rows(t.TableName).Count(r => Changed(r) > t.LastRequestDate) }).ToList();
        return Results.Json(new { SyncRequestDate = DateTimeOffset.UtcNow, SyncReqestHeaderResponseTables = counts, KillSyncs = false });
    }
});

app.MapPost("api/sync/data", (DataRequest request) =>
{
    lock (gate)
    {
        var page = Rows(request.TableName)
            .Where(r => Id(r) > request.MinPkId && Changed(r) > request.MinUpdateAtDate && Changed(r) <= request.MaxUpdateAtDate)
            .OrderBy(Id).Take(request.PageSize).ToList();
        return Results.Json(new { request.TableName, Data = JsonSerializer.Serialize(page) });
    }
});

app.MapPost("api/upload/{kind}", (string kind, JsonObject batch) =>
{
    if (!uploads.ContainsKey(kind) || batch["SyncData"] is not JsonArray items)
        return Results.BadRequest();
    lock (gate)
    {
        uploads[kind].AddRange(items.Select(i => i.DeepClone()));
        File.AppendAllText(Path.Combine(dataDir, kind + ".jsonl"), batch.ToJsonString() + "\n");
        if (kind == "trailusercomments")
        {
            var comments = Rows("TrailUserCommentEntity");
            foreach (var item in items)
            {
                var now = DateTime.UtcNow.ToString("o");
                var row = new JsonObject { ["PkId"] = comments.Select(Id).DefaultIfEmpty().Max() + 1 };
                foreach (var field in new[] { "CommentMessage", "EntityType", "EntityId", "EntityLatitude", "EntityLongitude", "A_Name", "A_GivenName", "A_FamilyName", "A_TrailName" })
                    row[field] = item[field]?.DeepClone();
                row["IsDeleted"] = false;
                row["ClientCreatedAt"] = item["CreatedAt"]?.DeepClone();
                row["CreatedAt"] = now;
                row["UpdatedAt"] = now;
                comments.Add(row);
                File.AppendAllText(commentsFile, row.ToJsonString() + "\n");
            }
        }
        return Results.Ok();
    }
});

app.MapGet("api/upload/{kind}", (string kind) =>
{
    lock (gate)
        return uploads.TryGetValue(kind, out var items) ? Results.Json(items) : Results.NotFound();
});

app.Run();

record TableRequest(string TableName, DateTimeOffset LastRequestDate);
record HeaderRequest(List<TableRequest> SyncRequestTables);
record DataRequest(string TableName, int MinPkId, DateTimeOffset MinUpdateAtDate, DateTimeOffset MaxUpdateAtDate, int PageSize);

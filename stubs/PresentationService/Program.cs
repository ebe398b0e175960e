// Stand-in for the DataCollection backend, which cannot be had here: the presentation service that the
// agent calls at its setting PresentationServiceEndPointAddress (this program's address + "api/"), the
// report server behind it, and the blob storage that it hands out shared access links for. Everything
// lives in memory while it runs.
// Settings (appsettings.json, or --Name=value on the command line): Urls, the loopback address and port;
// ApiKey, the tenant's key that every backend request must carry in its ApiKey header; SigningKey, which
// signs the blob links; LinkMinutes, how long a link stays valid.
using System.Collections.Concurrent;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.WebUtilities;

// appsettings.json is read from beside the program, wherever it is started from.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var settings = app.Configuration;
var json = new JsonSerializerOptions();
var blobs = new ConcurrentDictionary<string, byte[]>();
var blocks = new ConcurrentDictionary<string, ConcurrentDictionary<string, byte[]>>();
var collections = new ConcurrentDictionary<(string Tenant, string Name), Collection>();

// Every backend answer is a ServiceResult.
IResult Answer(object data, int errorCode = 0, string message = null) =>
    Results.Json(new { error_code = errorCode, error_message = message, error_message_explain = "", data }, json);

string Tenant(HttpRequest request) => request.Headers["tenant"].ToString();

IEnumerable<Collection> TenantCollections(HttpRequest request) =>
    collections.Values.Where(c => c.Tenant == Tenant(request)).OrderBy(c => c.Name);

string Sign(string permission, string expiry, string resource) =>
    Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(settings["SigningKey"]),
        Encoding.UTF8.GetBytes($"{permission}\n{expiry}\n{resource}"))).ToLowerInvariant();

// A write link signs its container and serves every blob in it; a read link signs one blob.
string Link(HttpRequest request, string permission, string container, string blob = null)
{
    // The expiry is Unix seconds and the signature is lowercase hex, unlike Azure SAS tokens,
    // which carry an ISO 8601 time in se and a Base64 signature. These links are checked only by
    // this stub.
    var expiry = DateTimeOffset.UtcNow.AddMinutes(settings.GetValue("LinkMinutes", 60)).ToUnixTimeSeconds().ToString();
    var resource = blob == null ? container : $"{container}/{blob}";
    var path = blob == null ? Uri.EscapeDataString(container) : $"{Uri.EscapeDataString(container)}/{Uri.EscapeDataString(blob)}";
    return $"{request.Scheme}://{request.Host}/blob/{path}?se={expiry}&sp={permission}&sig={Sign(permission, expiry, resource)}";
}

bool LinkValid(IQueryCollection query, string permission, string container, string blob)
{
    string expiry = query["se"];
    var expected = Sign(permission, expiry, permission == "w" ? container : $"{container}/{blob}");
    return query["sp"] == permission && long.TryParse(expiry, out var seconds) &&
        DateTimeOffset.FromUnixTimeSeconds(seconds) > DateTimeOffset.UtcNow &&
        CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(query["sig"].ToString()), Encoding.ASCII.GetBytes(expected));
}

// Blob storage, on the links handed out below.
app.MapPut("/blob/{container}/{blob}", async (string container, string blob, HttpRequest request) =>
{
    if (!LinkValid(request.Query, "w", container, blob))
    {
        return Results.StatusCode(403);
    }

    var body = new MemoryStream();
    await request.Body.CopyToAsync(body);
    var key = $"{container}/{blob}";
    var comp = request.Query["comp"].ToString();
    if (comp.Equals("block", StringComparison.OrdinalIgnoreCase))
    {
        blocks.GetOrAdd(key, _ => new ConcurrentDictionary<string, byte[]>())[request.Query["blockid"].ToString()] = body.ToArray();
        return Results.StatusCode(201);
    }

    if (comp.Equals("blockList", StringComparison.OrdinalIgnoreCase))
    {
        var staged = blocks.GetOrAdd(key, _ => new ConcurrentDictionary<string, byte[]>());
        // Only Latest entries of the block list are read. Azure Blob Storage also accepts
        // Committed and Uncommitted entries, which this stub ignores.
        var ids = XDocument.Parse(Encoding.UTF8.GetString(body.ToArray())).Root.Elements("Latest").Select(e => e.Value).ToList();
        if (ids.Any(id => !staged.ContainsKey(id)))
        {
            return Results.BadRequest("The block list names a block that was not staged.");
        }

        blobs[key] = ids.SelectMany(id => staged[id]).ToArray();
        blocks.TryRemove(key, out _);
        return Results.StatusCode(201);
    }

    // A PUT without comp, which Azure Blob Storage takes as a whole-blob upload, gets 400 here. In
    // this stub only staged blocks followed by a block list can create a blob.
    return Results.BadRequest($"Unknown comp {comp}.");
});

app.MapGet("/blob/{container}/{blob}", (string container, string blob, HttpRequest request) =>
    !LinkValid(request.Query, "r", container, blob) ? Results.StatusCode(403)
    : blobs.TryGetValue($"{container}/{blob}", out var data) ? Results.Bytes(data) : Results.NotFound());

// The presentation service; every call must carry the tenant's API key.
var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
    context.HttpContext.Request.Headers["ApiKey"].ToString() == settings["ApiKey"] ? await next(context) : Results.Unauthorized());

api.MapGet("/SharedAccessString/{access}", (string access, HttpRequest request) =>
{
    var blobName = request.Query["blob_name"].ToString();
    if (access == "write")
    {
        return Answer(Link(request, "w", Tenant(request)));
    }

    return access == "read" && blobName.Length > 0
        ? Answer(Link(request, "r", Tenant(request), blobName))
        : Answer(null, 1, $"No {access} link for blob '{blobName}'.");
});

// Loads a committed snapshot (a DataTable's XML with its schema) into a collection of the tenant.
api.MapPost("/Datasource", (Dictionary<string, string> body, HttpRequest request) =>
{
    if (!blobs.TryGetValue($"{body.GetValueOrDefault("blobContainerName")}/{body.GetValueOrDefault("blobFileName")}", out var snapshot))
    {
        return Answer(false, 2, "The snapshot blob has not been committed.");
    }

    var data = new DataSet();
    data.ReadXml(new MemoryStream(snapshot), XmlReadMode.ReadSchema);
    var table = data.Tables[0];
    var columns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
    var indexed = (body.GetValueOrDefault("indexedFields") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries);
    var name = body.GetValueOrDefault("collectionName");
    var collection = collections.GetOrAdd((Tenant(request), name), key => new Collection { Tenant = key.Tenant, Name = key.Name });
    lock (collection)
    {
        if (string.Equals(body.GetValueOrDefault("dropBeforeLoad"), "true", StringComparison.OrdinalIgnoreCase))
        {
            collection.Rows.Clear();
        }

        var rows = table.Rows.Cast<DataRow>().Select(row => columns.ToDictionary(c => c, c => row[c] is DBNull ? null : row[c].ToString())).ToList();
        if (indexed.Length > 0)
        {
            string Key(Dictionary<string, string> row) => string.Join("\0", indexed.Select(f => row.GetValueOrDefault(f)));
            var keys = rows.Select(Key).ToHashSet();
            collection.Rows.RemoveAll(r => keys.Contains(Key(r)));
        }

        collection.Rows.AddRange(rows);

        collection.Columns = columns;
        collection.LastImportUtc = DateTime.UtcNow;
    }

    return Answer(true);
});

api.MapPatch("/Datasource", (Dictionary<string, string> body, HttpRequest request) =>
{
    if (!collections.TryGetValue((Tenant(request), body.GetValueOrDefault("collectionName")), out var collection))
    {
        return Answer(false, 3, $"Unknown collection {body.GetValueOrDefault("collectionName")}.");
    }

    collection.LastImportUtc = DateTime.UtcNow;
    return Answer(true);
});

api.MapGet("/Datasource", (HttpRequest request) => Answer(TenantCollections(request).Select(c => new
{
    collection_name = c.Name,
    type = "collection",
    last_import_UTC = c.LastImportUtc,
    imported_columns = c.Columns,
    number_of_items_imported = c.Rows.Count
}).ToList()));

// One report per collection: all its rows.
api.MapGet("/DatasourceExport", (HttpRequest request) =>
    Answer(TenantCollections(request).Select(c => new { name = c.Name, uri = c.ReportUri }).ToList()));

api.MapPost("/DatasourceExport", (Dictionary<string, string> body, HttpRequest request) =>
{
    var reportUri = body.GetValueOrDefault("reporturi");
    var format = body.GetValueOrDefault("outputformat");
    var collection = TenantCollections(request).FirstOrDefault(c => c.ReportUri == reportUri);
    if (collection == null)
    {
        return Answer(null, 4, $"Unknown report {reportUri}.");
    }

    byte[] content;
    lock (collection)
    {
        content = format == "csv" ? collection.RenderCsv() : format == "xml" ? collection.RenderXml() : null;
    }

    if (content == null)
    {
        return Answer(null, 5, $"The report cannot be rendered as '{format}'.");
    }

    // The report is stored through the write link that the caller hands in.
    Uri.TryCreate(body.GetValueOrDefault("sharedaccessstring"), UriKind.Absolute, out var link);
    var segments = link?.AbsolutePath.Trim('/').Split('/');
    var container = segments?.Length == 2 && segments[0] == "blob" ? Uri.UnescapeDataString(segments[1]) : null;
    if (container == null || !LinkValid(new QueryCollection(QueryHelpers.ParseQuery(link.Query)), "w", container, null))
    {
        return Answer(null, 6, "The shared access string is not a valid write link.");
    }

    var requestId = Guid.NewGuid().ToString("N");
    blobs[$"{container}/{requestId}"] = content;
    return Answer(new
    {
        status = "ready",
        requestId,
        reportURI = reportUri,
        exports = new[] { new { id = requestId, status = "ready" } }
    });
});

app.Run();

class Collection
{
    public string Tenant;
    public string Name;
    public List<string> Columns = new List<string>();
    public List<Dictionary<string, string>> Rows = new List<Dictionary<string, string>>();
    public DateTime LastImportUtc;

    public string ReportUri => $"/reports/{Name}";

    // A header line and one line per row, separated by ';'; a field holding ';' or '"' is quoted.
    public byte[] RenderCsv()
    {
        static string Field(string value) =>
            value != null && (value.Contains(';') || value.Contains('"')) ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        var lines = new[] { string.Join(";", Columns) }.Concat(Rows.Select(r => string.Join(";", Columns.Select(c => Field(r.GetValueOrDefault(c))))));
        return Encoding.UTF8.GetBytes(string.Join("\n", lines) + "\n");
    }

    public byte[] RenderXml()
    {
        var table = new DataTable(Name);
        foreach (var column in Columns)
        {
            table.Columns.Add(column);
        }

        foreach (var row in Rows)
        {
            table.Rows.Add(Columns.Select(c => (object)row.GetValueOrDefault(c) ?? DBNull.Value).ToArray());
        }

        var stream = new MemoryStream();
        table.WriteXml(stream, XmlWriteMode.WriteSchema);
        return stream.ToArray();
    }
}

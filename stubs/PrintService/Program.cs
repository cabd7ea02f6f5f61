// Stand-in for the print service the agent talks to, on https://localhost:8443 with the
// self-signed certificate that stubs/start.sh makes. The state folder (first argument) holds
// cert.pfx, documents/KEY.pdf (a key's document is the PDF named after the key) and
// telemetry.log, where each telemetry event is appended as one JSON line.
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;

var state = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
var documents = Path.Combine(state, "documents");
var telemetryLog = Path.Combine(state, "telemetry.log");
var redeemedKeys = new ConcurrentDictionary<string, bool>();
var logLock = new object();
var logId = 0;

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(o =>
    o.Listen(IPAddress.Loopback, 8443, l => l.UseHttps(Path.Combine(state, "cert.pfx"), "printservice")));
var app = builder.Build();

// Only plain keys name a document, so a key can never reach outside the documents folder.
string? DocumentPath(string key)
{
    var path = Path.Combine(documents, key + ".pdf");
    return Regex.IsMatch(key, "^[A-Za-z0-9_-]+$") && File.Exists(path) ? path : null;
}

app.MapGet("/api/book_print/download", (string? key) =>
{
    if (string.IsNullOrWhiteSpace(key))
    {
        return Results.BadRequest("Download key is required.");
    }

    var path = DocumentPath(key);
    if (path == null)
    {
        return Results.NotFound("Download key not found.");
    }

    if (redeemedKeys.ContainsKey(key))
    {
        return Results.StatusCode(StatusCodes.Status403Forbidden);
    }

    // The archive password is the agent's: the key with its digits dropped, upper-cased.
    var zip = new MemoryStream();
    using (var zipStream = new ZipOutputStream(zip) { IsStreamOwner = false })
    {
        var password = new string(key.Where(c => !char.IsDigit(c)).ToArray()).ToUpperInvariant();
        zipStream.Password = password.Length == 0 ? null : password;
        zipStream.PutNextEntry(new ZipEntry(Path.GetFileName(path)));
        using var document = File.OpenRead(path);
        document.CopyTo(zipStream);
    }

    return Results.File(zip.ToArray(), "application/zip", key + ".zip");
});

app.MapPost("/api/book_print/redeem", (HttpRequest request) =>
{
    var key = request.Form["key"].ToString();
    if (DocumentPath(key) == null)
    {
        return Results.NotFound("Download key not found.");
    }

    redeemedKeys[key] = true;
    return Results.Ok($"Key {key} redeemed.");
}).DisableAntiforgery();

app.MapPost("/api/book_print_logs", (JsonElement log) =>
{
    int id;
    lock (logLock)
    {
        id = ++logId;
        File.AppendAllText(telemetryLog, JsonSerializer.Serialize(log) + Environment.NewLine);
    }

    return Results.Created($"/api/book_print_logs/{id}", new { id });
});

app.Run();

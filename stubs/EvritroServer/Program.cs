// Stand-in for the print-center server (the "Evritro" HTTP API) that the app talks to: a small working
// server whose answers are computed from its settings (evritro.json beside it, or --config FILE, and
// any setting on the command line, e.g. --UploadLimit 1000) and its state (sessions, the jobs folder).
// Its print center page releases the user's waiting jobs at a QR code that the app hands the page.
// Start it on a loopback address, e.g. --urls http://127.0.0.10:80: the app's domain check wants a
// dotted host name and uses plain http only on port 80.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.Configuration.AddJsonFile(Path.GetFullPath(builder.Configuration["config"] ?? "evritro.json", AppContext.BaseDirectory)).AddCommandLine(args);
var settings = builder.Configuration.Get<ServerSettings>();
var jobsRoot = Path.GetFullPath(settings.JobsFolder, AppContext.BaseDirectory);
var sessions = new ConcurrentDictionary<string, UserSettings>();
const string SessionCookie = "EvritroSession";
const string UserUriCookie = "EvritroAPI.X-EVRITRO-USER-URI";
const string AuthorizationScheme = "EVRITRO-USER ";

UserSettings SignedIn(HttpContext context) =>
    context.Request.Cookies.TryGetValue(SessionCookie, out var token) && sessions.TryGetValue(token, out var user) ? user : null;

string[] JobsOf(UserSettings user)
{
    var folder = Path.Combine(jobsRoot, user.Name);
    return Directory.Exists(folder)
        ? Directory.GetFiles(folder).Where(f => !f.EndsWith(".json")).Select(Path.GetFileName).OrderBy(f => f).ToArray()
        : Array.Empty<string>();
}

var app = builder.Build();

app.MapGet("/myprintcenter", (HttpContext context) =>
{
    var user = SignedIn(context);
    string title, body;
    if (user == null)
    {
        title = "Print Center";
        body = "<p>Sign in to see your print jobs.</p>";
    }
    else
    {
        var jobs = JobsOf(user);
        var code = context.Request.Query["ReleaseCode"].ToString();
        var released = "";
        if (code.Length > 0)
        {
            // Releasing at a printer's code: the waiting jobs and their metadata move to released/CODE.
            var folder = Path.Combine(jobsRoot, user.Name);
            var target = Directory.CreateDirectory(Path.Combine(folder, "released", code)).FullName;
            foreach (var file in Directory.GetFiles(folder)) File.Move(file, Path.Combine(target, Path.GetFileName(file)));
            released = $", {jobs.Length} released at {code}";
            jobs = JobsOf(user);
        }
        title = $"Print Center - {user.DisplayName} ({jobs.Length} jobs{released})";
        body = "<ul>" + string.Concat(jobs.Select(j => "<li>" + WebUtility.HtmlEncode(j) + "</li>")) + "</ul>";
    }
    // The page's own script: the app hands it a scanned QR code, and the page asks its server to release there.
    var script = "<script>var app = { collections: { global: { set: function (name, value) { if (name == 'RequestQRcode') " +
        $"location.href = '{context.Request.Scheme}://{context.Request.Host}/myprintcenter?ReleaseCode=' + encodeURIComponent(value); }} }} }} }};</script>";
    return Results.Content($"<!DOCTYPE html><html><head><title>{WebUtility.HtmlEncode(title)}</title>{script}</head><body>{body}</body></html>", "text/html");
});

app.MapGet("/EvritroAPI/logon", (HttpContext context) =>
{
    var authorization = context.Request.Headers.Authorization.ToString();
    UserSettings user = null;
    if (authorization.StartsWith(AuthorizationScheme))
    {
        try
        {
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(AuthorizationScheme.Length)));
            var colon = pair.IndexOf(':');
            user = settings.Users.FirstOrDefault(u => colon > 0 && u.Name == pair[..colon] && u.Password == pair[(colon + 1)..]);
        }
        catch (FormatException)
        {
        }
    }
    if (user == null) return Results.Unauthorized();
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    sessions[token] = user;
    var lifetime = context.Request.Query["KeepMeLoggedIn"] == "yes" ? TimeSpan.FromDays(14) : TimeSpan.FromHours(8);
    var cookie = new CookieOptions { Expires = DateTimeOffset.UtcNow.Add(lifetime), Path = "/" };
    context.Response.Cookies.Append(SessionCookie, token, new CookieOptions { Expires = cookie.Expires, Path = "/", HttpOnly = true });
    // The cookie value is URL-encoded by ASP.NET Core; the user URI is the user's name.
    context.Response.Cookies.Append(UserUriCookie, user.Name, cookie);
    var names = user.DisplayName.Split(' ', 2);
    return Results.Json(new
    {
        user.DisplayName,
        FirstNames = names[0],
        LastName = names.Length > 1 ? names[1] : "",
        Identifier = user.Name,
        Roles = new[] { "User" },
        Privileges = new { Printing = new { user.WebUpload } }
    }, new JsonSerializerOptions());
});

app.MapGet("/EvritroAPI/settings", (HttpContext context) =>
{
    context.Response.Headers["X-EVRITRO-API-VERSION"] = settings.ApiVersion;
    return Results.Json(new Dictionary<string, object>
    {
        ["PrintCenter"] = new Dictionary<string, object>
        {
            ["Maximum Allowed Upload"] = settings.UploadLimit,
            ["EnableCameraScanner"] = settings.EnableCameraScanner,
            ["FinishingOptions"] = settings.FinishingOptions
        }
    });
});

app.MapGet("/EvritroAPI/client/text", (string jsVariable) =>
{
    var text = JsonSerializer.Serialize(new Dictionary<string, string> { ["UploadFailed_ExceededSize_Text"] = settings.UploadSizeMessage });
    return Results.Text($"var {jsVariable} = {text};", "application/javascript");
});

app.MapPost("/EvritroAPI/{userUri}/printjobs", async (string userUri, HttpContext context) =>
{
    var user = SignedIn(context);
    if (user == null) return Results.Unauthorized();
    if (user.Name != userUri || user.WebUpload != "Allow") return Results.StatusCode(StatusCodes.Status403Forbidden);
    if (!context.Request.HasFormContentType) return Results.BadRequest();
    var form = await context.Request.ReadFormAsync();
    var file = form.Files["Content"];
    if (file == null) return Results.BadRequest();
    if (file.Length > settings.UploadLimit) return Results.StatusCode(StatusCodes.Status413PayloadTooLarge);
    var extension = Path.GetExtension(file.FileName).TrimStart('.').ToLowerInvariant();
    if (!settings.AcceptedTypes.Contains(extension)) return Results.StatusCode(StatusCodes.Status415UnsupportedMediaType);
    var folder = Path.Combine(jobsRoot, user.Name);
    Directory.CreateDirectory(folder);
    var id = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");
    var stored = Path.Combine(folder, id + "-" + Path.GetFileName(file.FileName));
    await using (var target = File.Create(stored))
        await file.CopyToAsync(target);
    await File.WriteAllTextAsync(stored + ".json", form["MetaData"].ToString());
    return Results.Created($"/EvritroAPI/{userUri}/printjobs/{id}", new { Id = id, Name = file.FileName, Size = file.Length });
});

app.Run();

public class UserSettings
{
    public string Name { get; set; }
    public string Password { get; set; }
    public string DisplayName { get; set; }
    public string WebUpload { get; set; } = "Allow";
}

public class ServerSettings
{
    public string ApiVersion { get; set; } = "4.12.0";
    public long UploadLimit { get; set; }
    public string EnableCameraScanner { get; set; } = "Allow";
    public Dictionary<string, string> FinishingOptions { get; set; } = new Dictionary<string, string>();
    public string UploadSizeMessage { get; set; } = "";
    public string[] AcceptedTypes { get; set; } = Array.Empty<string>();
    public string JobsFolder { get; set; } = "jobs";
    public List<UserSettings> Users { get; set; } = new List<UserSettings>();
}

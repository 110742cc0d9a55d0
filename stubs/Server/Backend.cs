// Stand-in for the app's backend. It answers the config rows of a data file for the posted
// language, keeps user content, sessions and coins per licence key in memory, and serves lesson
// files from a folder. Settings: urls (default http://localhost:8080/), DataFile, FilesFolder.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.FileProviders;

public static class Backend
{
    public static readonly ConcurrentDictionary<string, string> Store = new();

    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://localhost:8080/");
        }
        var app = builder.Build();
        string dataFile = app.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "config.json");
        string filesFolder = Path.Combine(app.Environment.ContentRootPath, app.Configuration["FilesFolder"] ?? "files");
        Directory.CreateDirectory(filesFolder);

        app.MapPost("/config", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            using var data = JsonDocument.Parse(File.ReadAllText(dataFile));
            return data.RootElement.TryGetProperty(form["language"].ToString(), out var rows) ? rows.GetRawText() : "[]";
        });
        app.MapPost("/getusercontent", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            return Store.TryGetValue(form["licencekey"] + "/userdata", out var content) ? content : "ICERIKYOK";
        });
        MapSet(app, "/setusercontent", "userdata");
        MapSet(app, "/setusersessioncontent", "usersessiondata");
        MapSet(app, "/setusercoincontent", "usercoindata");
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new PhysicalFileProvider(filesFolder),
            RequestPath = "/data",
            ServeUnknownFileTypes = true
        });
        return app;
    }

    // Stores the posted field under the licence key and answers what was stored.
    static void MapSet(WebApplication app, string path, string field)
    {
        app.MapPost(path, async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            return Store[form["licencekey"] + "/" + field] = form[field].ToString();
        });
    }
}

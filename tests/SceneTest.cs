// Runs the scripts through the example's scene against the server stand-in on a free port.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base for scene tests; the constructor and Dispose bracket each test around shared static state.
/// </summary>
public abstract class SceneTest : IDisposable
{
    /// <summary>
    /// One temp root for the whole run; every test's device folder and the server's data live under
    /// it.
    /// </summary>
    static readonly string root = Directory.CreateTempSubdirectory("scene-test").FullName;
    static readonly string dataFile = Path.Combine(root, "config.json");
    protected static readonly string filesFolder = Path.Combine(root, "files");
    /// <summary>
    /// Static initializers run in order, so dataFile and filesFolder are set before StartServer
    /// reads them.
    /// </summary>
    static readonly string address = StartServer();
    protected Scene scene;

    static string StartServer()
    {
        // Port 0 lets the system pick a free port; app.Urls then reports the one actually bound.
        WebApplication app = Backend.Create(new[] { "--urls", "http://127.0.0.1:0", "--DataFile", dataFile, "--FilesFolder", filesFolder, "--Logging:LogLevel:Default=Warning" });
        app.StartAsync().Wait();
        return app.Urls.First() + "/";
    }

    protected SceneTest()
    {
        CaltarelConstants.serverAddress = address;
        // A fresh device folder per test, so files written by one test never count as already
        // downloaded in the next.
        Application.persistentDataPath = Path.Combine(root, Guid.NewGuid().ToString());
        Application.version = "1.1.9";
        WriteConfig();
    }

    // Writes the config rows the server answers, every key present, some replaced.
    protected static void WriteConfig(params (string key, string value)[] replaced)
    {
        var rows = new Dictionary<string, string>
        {
            ["UpdateNumber"] = "1.0.0",
            ["IosAppId"] = "",
            ["Win32Url"] = "",
            ["Win64Url"] = "",
            ["LocalizationTexts"] = "[]",
            ["LockButtons_School_IDs"] = "",
            ["LockButtons_GradeLevels"] = "",
            ["LockButtons_AfterLesson_School_IDs"] = "",
            ["LockButtons_AfterLesson_GradeLevels"] = "",
            ["WaitSounds"] = "0",
        };
        foreach (var (key, value) in replaced)
        {
            rows[key] = value;
        }
        // Each pair becomes an object with remote_key and remote_value, stored as a list under
        // dbPrefix.
        var list = rows.Select(r => new { remote_key = r.Key, remote_value = r.Value });
        File.WriteAllText(dataFile, JsonSerializer.Serialize(new Dictionary<string, object> { [CaltarelConstants.dbPrefix] = list }));
    }

    protected static string ClosedAddress()
    {
        // Binds to get a free port, then stops, leaving an address where nothing listens.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    // Runs frames of simulated time until the condition holds, giving requests real time to finish.
    protected static void RunUntil(Func<bool> condition, float deltaTime = 0.02f)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // do-while steps at least one frame even if the condition already holds; the 10-second
        // stopwatch ends the wait if it never does.
        do
        {
            FrameLoop.Step(deltaTime);
            // Gives background requests real wall time, since simulated time alone does not finish
            // them.
            Thread.Sleep(2);
        }
        while (!condition() && clock.Elapsed.TotalSeconds < 10);
    }

    protected static void RunFrames(int count, float deltaTime = 0.02f)
    {
        for (int i = 0; i < count; i++)
        {
            FrameLoop.Step(deltaTime);
            Thread.Sleep(2);
        }
    }

    public void Dispose()
    {
        FrameLoop.UnloadScene();
        // Static events outlive the test; clearing them stops earlier subscribers from counting in
        // later tests.
        DownloadManager.downloadDone = null;
        DownloadManager.downloadFail = null;
        DataManager.checkMenues = null;
    }
}

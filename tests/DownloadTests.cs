/*
 * Drives the scene's download manager against files placed in the local server's files folder,
 * then checks what ends up under the device data path. Each test seeds rows into the remote table
 * through StartScene, builds the lists with CreateDownloadList and steps frames until the done or
 * fail counter moves. Tests cover which rows are skipped, where Arabic sounds come from, an empty
 * list, a failed file, virtual lessons, the permission path and cancelling through
 * HideLodingPanel. Results are read from the loading panel, the files left on disk and the two
 * counters.
 */
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class DownloadTests : SceneTest
{
    /// <summary>
    /// A new name for each test instance, so server and device paths never meet files from another
    /// test.
    /// </summary>
    readonly string folder = Guid.NewGuid().ToString();
    int done;
    int failed;

    /// <summary>
    /// Sets the folder and rows before the first frame runs, then subscribes the counters to the
    /// static events that Dispose clears after each test.
    /// </summary>
    DownloadManager StartScene(params RemoteManager.TableData[] rows)
    {
        scene = new Scene();
        scene.menuManager.klasorAdi = folder;
        scene.remoteManager.table.AddRange(rows);
        DownloadManager.downloadDone += () => done++;
        DownloadManager.downloadFail += () => failed++;
        RunFrames(1);
        return scene.downloadManager;
    }

    void OnServer(string path, string content)
    {
        // Server paths carry a folder prefix, so the subfolder must exist before writing.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(filesFolder, path)));
        File.WriteAllText(Path.Combine(filesFolder, path), content);
    }

    string OnDevice(string name) => Path.Combine(Application.persistentDataPath, folder, name);

    [Fact]
    public void MissingFilesAreDownloadedBehindThePanelThenDownloadDone()
    {
        OnServer(folder + "/a1.png", "picture");
        OnServer(folder + "/s1.ogg", "sound");
        // The trailing space in "a1 " is expected to be trimmed, since the file is later found as
        // a1.png.
        DownloadManager download = StartScene(new RemoteManager.TableData { resim = "a1 ", s1 = "s1" });
        download.CreateDownloadList();
        // One picture from resim and one sound from s1.
        Assert.Equal(2, download.downloadList.Count);
        Assert.NotNull(scene.applicationManager.loadingPanel);
        RunUntil(() => done > 0);
        Assert.Equal("picture", File.ReadAllText(OnDevice("a1.png")));
        Assert.Equal("sound", File.ReadAllText(OnDevice("s1.ogg")));
        // Uses == rather than Assert.Null, so a panel that Unity reports as destroyed also counts
        // as gone.
        Assert.True(scene.applicationManager.loadingPanel == null);
        Assert.Equal((1, 0), (done, failed));
    }

    [Fact]
    public void ListSkipsSoundsWithAISoundsTextPicturesOutsidePathsFilesOnDiskAndDuplicates()
    {
        // p1 with a sound skipped under aISounds, p2 marked by resim_metindir, a path leaving the
        // folder, a duplicate p1 and "here" already on disk; only p1.png should remain.
        DownloadManager download = StartScene(
            new RemoteManager.TableData { resim = "p1", ses = "s1" },
            new RemoteManager.TableData { resim = "p2", resim_metindir = 1 },
            new RemoteManager.TableData { resim = "../out" },
            new RemoteManager.TableData { resim = "p1" },
            new RemoteManager.TableData { resim = "here" });
        // Set after StartScene but before the list is built; downloadContent false keeps the
        // download from starting, so no panel opens and neither counter moves.
        scene.settingsManager.aISounds = true;
        scene.settingsManager.downloadContent = false;
        Directory.CreateDirectory(Path.GetDirectoryName(OnDevice("here.png")));
        File.WriteAllText(OnDevice("here.png"), "");
        download.CreateDownloadList();
        Assert.Equal(CaltarelConstants.dataLink + "/" + folder + "/p1.png", download.downloadList.Single().kaynak);
        Assert.Equal(OnDevice("p1.png"), download.downloadList.Single().hedef);
        RunFrames(20);
        Assert.True(scene.applicationManager.loadingPanel == null);
        Assert.Equal((0, 0), (done, failed));
    }

    [Fact]
    public void ArabicSoundsComeFromAllSounds()
    {
        OnServer("ALLSOUNDS/ar1.ogg", "arabic");
        DownloadManager download = StartScene(new RemoteManager.TableData { soruses = "ar1" });
        // With Arabic chosen, soruses sounds are fetched from ALLSOUNDS instead of the lesson
        // folder, yet saved under the lesson folder.
        scene.languageManager.caltarelLanguage = CaltarelConstants.CaltarelLanguage.Arabic;
        download.CreateDownloadList();
        Assert.Equal(CaltarelConstants.dataLink + "/ALLSOUNDS/ar1.ogg", download.downloadList.Single().kaynak);
        RunUntil(() => done > 0);
        Assert.Equal("arabic", File.ReadAllText(OnDevice("ar1.ogg")));
    }

    [Fact]
    public void NothingToFetchRaisesDownloadDoneAtOnceWithoutPanel()
    {
        DownloadManager download = StartScene(new RemoteManager.TableData());
        download.CreateDownloadList();
        // Raised during CreateDownloadList itself, with no frame stepped.
        Assert.Equal(1, done);
        Assert.True(scene.applicationManager.loadingPanel == null);
    }

    [Fact]
    public void MissingFileDeletesThePartialFileClosesThePanelAndRaisesDownloadFail()
    {
        OnServer(folder + "/a1.png", "picture");
        OnServer(folder + "/a3.png", "picture");
        // a2 is not on the server; a1 is kept, a2 is removed after its failure and a3 is never
        // fetched.
        DownloadManager download = StartScene(new RemoteManager.TableData { resim = "a1" }, new RemoteManager.TableData { resim = "a2" }, new RemoteManager.TableData { resim = "a3" });
        download.CreateDownloadList();
        RunUntil(() => failed > 0);
        // Extra frames show nothing resumes after the failure and the panel stays closed.
        RunFrames(20);
        Assert.True(File.Exists(OnDevice("a1.png")));
        Assert.False(File.Exists(OnDevice("a2.png")));
        Assert.False(File.Exists(OnDevice("a3.png")));
        Assert.True(scene.applicationManager.loadingPanel == null);
        Assert.Equal((0, 1), (done, failed));
    }

    [Fact]
    public void VirtualLessonFilesWaitForDownloadVirtualFiles()
    {
        OnServer(folder + "/v1.png", "virtual");
        DownloadManager download = StartScene(new RemoteManager.TableData { resim = "v1" });
        scene.menuManager.virtualLesson = true;
        download.CreateDownloadList();
        Assert.Empty(download.downloadList);
        Assert.Single(download.virtualDownloadList);
        // The empty main list already raised done, as in the empty-row test, so the count is reset
        // to wait for the virtual download alone.
        done = 0;
        download.DownloadVirtualFiles();
        RunUntil(() => done > 0);
        Assert.Equal("virtual", File.ReadAllText(OnDevice("v1.png")));
    }

    [Fact]
    public void PermissionStartsTheDownloadThatContentSettingHeldBack()
    {
        OnServer(folder + "/a1.png", "picture");
        DownloadManager download = StartScene(new RemoteManager.TableData { resim = "a1" });
        // Held back at build time; the 20 frames prove no file appears until permission is given.
        scene.settingsManager.downloadContent = false;
        download.CreateDownloadList();
        RunFrames(20);
        Assert.False(File.Exists(OnDevice("a1.png")));
        scene.settingsManager.downloadContent = true;
        scene.permissionPanel.GivePermission();
        RunUntil(() => done > 0);
        Assert.Equal("picture", File.ReadAllText(OnDevice("a1.png")));
    }

    [Fact]
    public void HideLodingPanelStopsTheDownloadWithoutDownloadDoneAndRemovesThePartialFile()
    {
        // A server that sends the first part of a file, then stalls.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task.Run(async () =>
        {
            using TcpClient client = await listener.AcceptTcpClientAsync();
            // Promises 100 bytes but sends only four, so a1.png exists while the request is still
            // open.
            await client.GetStream().WriteAsync(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100\r\n\r\npart"));
            await Task.Delay(10000);
        });
        DownloadManager download = StartScene(new RemoteManager.TableData { resim = "a1" }, new RemoteManager.TableData { resim = "a2" });
        // Changed after StartScene but before the list is built, so the requests go to this
        // listener.
        CaltarelConstants.serverAddress = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        download.CreateDownloadList();
        RunUntil(() => File.Exists(OnDevice("a1.png")));
        // Cancelling mid-file must delete the partial a1.png, never start a2 and raise neither
        // event.
        download.HideLodingPanel();
        RunFrames(50);
        listener.Stop();
        Assert.True(scene.applicationManager.loadingPanel == null);
        Assert.False(File.Exists(OnDevice("a1.png")));
        Assert.False(File.Exists(OnDevice("a2.png")));
        Assert.Equal((0, 0), (done, failed));
    }
}

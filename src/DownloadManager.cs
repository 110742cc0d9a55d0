/*
 * Collects lesson pictures and sounds not yet on the device and downloads them one after another
 * behind a loading panel. AddVirtualDownloadList walks RemoteManager's table rows, and AddFile
 * builds each file's server URL and device path, dropping files already present. For a virtual
 * lesson the files go to virtualDownloadList, which DownloadVirtualFiles fetches later.
 * DownloadAllFiles calls DownloadFile for each entry and reads the static downloadSuccess flag it
 * sets, then reports the outcome through the static downloadDone or downloadFail actions.
 * StartDownload also runs whenever PermissionPanel.permissionDone fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class DownloadManager : Singleton<DownloadManager>
{
    [SerializeField] private Transform spawnHolder;
    [SerializeField] private GameObject loadingPanelPrefab;
    private MenuManager menuManager;
    private ApplicationManager applicationManager;
    public List<CaltarelConstants.FileClass> downloadList;
    public List<CaltarelConstants.FileClass> virtualDownloadList;
    public static UnityAction downloadDone;
    public static UnityAction downloadFail;
    public static bool downloadSuccess;
    /// <summary>
    /// Set by HideLodingPanel and cleared by StartDownload; while it is set, DownloadAllFiles stops
    /// fetching and does not raise downloadDone.
    /// </summary>
    private bool breaking;
    private UnityWebRequest fileRequest;
    private void OnEnable()
    {
        PermissionPanel.permissionDone += StartDownload;
    }

    private void OnDisable()
    {
        PermissionPanel.permissionDone -= StartDownload;
    }

    void Start()
    {
        menuManager = Singleton<MenuManager>.Instance;
        applicationManager = Singleton<ApplicationManager>.Instance;
    }

    /// <summary>
    /// Starts a fresh regular list, so earlier entries are dropped; virtualDownloadList is not
    /// cleared here.
    /// </summary>
    public void CreateDownloadList()
    {
        downloadList = new List<CaltarelConstants.FileClass>();
        AddVirtualDownloadList();
        TryDownload();
    }

    /// <summary>
    /// Each file goes to downloadList or virtualDownloadList according to menuManager.virtualLesson
    /// in AddFile. A picture is added only when resim is set and resim_metindir is 0; sounds are
    /// added only when the aISounds setting is off.
    /// </summary>
    public void AddVirtualDownloadList()
    {
        foreach (var table in Singleton<RemoteManager>.Instance.table)
        {
            if (!string.IsNullOrEmpty(table.resim))
            {
                if (table.resim_metindir == 0)
                {
                    AddFile(table.resim, CaltarelConstants.FileType.Image);
                }
            }
            if (!Singleton<SettingsManager>.Instance.aISounds)
            {
                if (!string.IsNullOrEmpty(table.ses))
                {
                    AddFile(table.ses, CaltarelConstants.FileType.Sound);
                }
                if (!string.IsNullOrEmpty(table.soruses))
                {
                    AddFile(table.soruses, CaltarelConstants.FileType.Sound);
                }
                if (!string.IsNullOrEmpty(table.cevapses))
                {
                    AddFile(table.cevapses, CaltarelConstants.FileType.Sound);
                }
                if (!string.IsNullOrEmpty(table.kelimeses))
                {
                    AddFile(table.kelimeses, CaltarelConstants.FileType.Sound);
                }
                if (!string.IsNullOrEmpty(table.metinses))
                {
                    AddFile(table.metinses, CaltarelConstants.FileType.Sound);
                }
                if (!string.IsNullOrEmpty(table.s1))
                {
                    AddFile(table.s1, CaltarelConstants.FileType.Sound);
                }
                if (!string.IsNullOrEmpty(table.s2))
                {
                    AddFile(table.s2, CaltarelConstants.FileType.Sound);
                }
                if (!string.IsNullOrEmpty(table.s3))
                {
                    AddFile(table.s3, CaltarelConstants.FileType.Sound);
                }
                if (!string.IsNullOrEmpty(table.s4))
                {
                    AddFile(table.s4, CaltarelConstants.FileType.Sound);
                }
                if (!string.IsNullOrEmpty(table.s5))
                {
                    AddFile(table.s5, CaltarelConstants.FileType.Sound);
                }
                if (!string.IsNullOrEmpty(table.s6))
                {
                    AddFile(table.s6, CaltarelConstants.FileType.Sound);
                }
                if (!string.IsNullOrEmpty(table.s7))
                {
                    AddFile(table.s7, CaltarelConstants.FileType.Sound);
                }
                if (!string.IsNullOrEmpty(table.s8))
                {
                    AddFile(table.s8, CaltarelConstants.FileType.Sound);
                }
                if (!string.IsNullOrEmpty(table.s9))
                {
                    AddFile(table.s9, CaltarelConstants.FileType.Sound);
                }
                if (!string.IsNullOrEmpty(table.s10))
                {
                    AddFile(table.s10, CaltarelConstants.FileType.Sound);
                }
            }
        }
    }

    public void DownloadVirtualFiles()
    {
        // downloadList is pointed at the virtual list itself, so both fields then share one list
        // object.
        downloadList = virtualDownloadList;
        TryDownload();
    }

    private void AddFile(string dosyaadi, CaltarelConstants.FileType type)
    {
        Helpers.SetDirectoryPath(menuManager.klasorAdi);
        // Attributes for files
        string dosyaAdiUzantili = string.Empty;
        string dosyaHedefYol = string.Empty;
        string dosyaUrlYolu = string.Empty;
        // Check File Type
        if (type == CaltarelConstants.FileType.Image)
        {
            // The name is trimmed and given an extension. For example, "a1 " as an image becomes
            // "a1.png", fetched from urlPath + "/a1.png" and saved as devicePath + "/a1.png".
            dosyaAdiUzantili = dosyaadi.Trim() + ".png";
            dosyaHedefYol = Helpers.devicePath + "/" + dosyaAdiUzantili;
            dosyaUrlYolu = Helpers.urlPath + "/" + dosyaAdiUzantili;
        }
        else if (type == CaltarelConstants.FileType.Sound)
        {
            dosyaAdiUzantili = dosyaadi.Trim() + ".ogg";
            // Arabic sounds are fetched from a shared ALLSOUNDS folder under dataLink instead of
            // the lesson folder, but are still saved into the lesson's device folder.
            if (Singleton<LanguageManager>.Instance.caltarelLanguage == CaltarelConstants.CaltarelLanguage.Arabic)
            {
                dosyaHedefYol = Helpers.devicePath + "/" + dosyaAdiUzantili;
                dosyaUrlYolu = CaltarelConstants.dataLink + "/ALLSOUNDS/" + dosyaAdiUzantili;
                // This folder is built under persistentDataPath and is created if absent; it is
                // separate from the target path set above.
                var createFolderPath = Application.persistentDataPath + "/" + CaltarelConstants.dataLink + "/ALLSOUNDS";
                if (!Directory.Exists(createFolderPath))
                {
                    Directory.CreateDirectory(createFolderPath);
                }
            }
            else
            {
                dosyaHedefYol = Helpers.devicePath + "/" + dosyaAdiUzantili;
                dosyaUrlYolu = Helpers.urlPath + "/" + dosyaAdiUzantili;
            }
        }
        // Names whose final path resolves outside devicePath, such as one containing "../", are
        // logged and skipped.
        if (!IsInsideFolder(Helpers.devicePath, dosyaHedefYol))
        {
            Debug.Log("<color=red>" + dosyaadi + " indirilemedi</color>");
            return;
        }
        CaltarelConstants.FileClass tempFile = new CaltarelConstants.FileClass
        {
            isim = dosyaadi,
            kaynak = dosyaUrlYolu,
            hedef = dosyaHedefYol
        };

        // Files already on disk are not queued. Contains then keeps an entry from being added
        // twice, with equality as FileClass defines it.
        if (!File.Exists(tempFile.hedef))
        {
            if (menuManager.virtualLesson)
            {
                if (!virtualDownloadList.Contains(tempFile))
                {
                    virtualDownloadList.Add(tempFile);
                }
            }
            else
            {
                if (!downloadList.Contains(tempFile))
                {
                    downloadList.Add(tempFile);
                }
            }
        }
    }

    /// <summary>
    /// The root gets exactly one trailing separator, so a sibling folder sharing its prefix does
    /// not count as inside: with root "/d/abc", the path "/d/abcd/x" is outside. An empty folder
    /// means the current directory, and any path error yields false.
    /// </summary>
    private static bool IsInsideFolder(string folder, string path)
    {
        try
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// With nothing to fetch, downloadDone fires at once and no panel is shown.
    /// </summary>
    private void TryDownload()
    {
        if (downloadList.Count > 0)
        {
            StartDownload();
        }
        else
        {
            downloadDone?.Invoke();
        }
    }

    private void StartDownload()
    {
        // When content downloading is turned off, nothing starts and neither downloadDone nor
        // downloadFail is raised.
        if (Singleton<SettingsManager>.Instance.downloadContent)
        {
            breaking = false;
            ShowLodingPanel();
            StartCoroutine(DownloadAllFiles());
        }
    }

    IEnumerator DownloadAllFiles()
    {
        bool downloadfinished = true;
        int i = 0;
        // Files are fetched one at a time; each DownloadFile runs to completion before
        // downloadSuccess is read.
        while (i < downloadList.Count)
        {
            if (breaking) break;
            string urlPath = downloadList[i].kaynak;
            string filename = downloadList[i].hedef;
            yield return StartCoroutine(DownloadFile(urlPath, filename));
            // On the first failure, the partly written file is deleted and the rest of the list is
            // skipped. The steps after StopAllCoroutines still run, because a coroutine only stops
            // at its next yield and none follows.
            if (downloadSuccess == false)
            {
                StopAllCoroutines();
                downloadfinished = false;
                HideLodingPanel();
                downloadFail?.Invoke();
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                break;
            }
            i++;
        }
        // breaking is read before HideLodingPanel sets it, so on the success path downloadDone
        // still fires after the panel closes.
        if (downloadfinished && !breaking)
        {
            HideLodingPanel();
            downloadDone?.Invoke();
        }
    }

    IEnumerator DownloadFile(string dosyaUrlYolu, string dosyaHedefYol)
    {
        var www = fileRequest = new UnityWebRequest(dosyaUrlYolu, "GET");
        // DownloadHandlerFile writes the response straight to the target path, and removes the
        // partial file when the request is disposed before it finishes.
        www.downloadHandler = new DownloadHandlerFile(dosyaHedefYol) { removeFileOnAbort = true };
        yield return www.SendWebRequest();
        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("<color=yellow>" + dosyaUrlYolu + " indirildi</color>");
            // Shared static result, read by DownloadAllFiles right after this coroutine finishes.
            downloadSuccess = true;
        }
        else
        {
            Debug.Log("<color=red>" + dosyaUrlYolu + " indirilemedi</color>");
            downloadSuccess = false;
        }
        www.Dispose();
    }

    public void ShowLodingPanel()
    {
        Debug.Log("<color=green>Downloading Panel Showed.</color>");
        // The new panel is kept in ApplicationManager.loadingPanel, where HideLodingPanel finds
        // it.
        applicationManager.loadingPanel = Instantiate(loadingPanelPrefab, spawnHolder);
    }

    public void HideLodingPanel()
    {
        // Returns early when no panel exists. Otherwise it also sets breaking, stops every
        // coroutine on this component and disposes the file request, which aborts any download
        // still in progress and removes its partial file.
        if (applicationManager.loadingPanel == null) return;
        Debug.Log("<color=green>Downloading Panel Closed.</color>");
        breaking = true;
        StopAllCoroutines();
        fileRequest?.Dispose();
        Destroy(applicationManager.loadingPanel);
    }
}

/*
 * The scene that Unity would load for the app, with what its editor would set in it: the managers,
 * the download manager's loading-panel prefab and spawn holder, the permission panel, and day and
 * night pairs that cross-fade.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class Scene
{
    public readonly ApplicationManager applicationManager;
    public readonly MenuManager menuManager;
    public readonly RemoteManager remoteManager;
    public readonly SettingsManager settingsManager;
    public readonly LanguageManager languageManager;
    public readonly ConfigRemoteManager configRemoteManager;
    public readonly DataManager dataManager;
    public readonly DownloadManager downloadManager;
    public readonly PermissionPanel permissionPanel;
    public readonly DayAndNight dayAndNight;

    /// <summary>
    /// Every manager sits on one GameObject, and each AddComponent runs its Awake at once, so by
    /// the end of the constructor every Singleton Instance points at this scene's component;
    /// building a second Scene repoints them all. Start methods wait for the first FrameLoop.Step,
    /// so fields set between construction and that step are already in place when Start runs.
    /// </summary>
    public Scene()
    {
        GameObject managers = new GameObject();
        applicationManager = managers.AddComponent<ApplicationManager>();
        menuManager = managers.AddComponent<MenuManager>();
        remoteManager = managers.AddComponent<RemoteManager>();
        settingsManager = managers.AddComponent<SettingsManager>();
        languageManager = managers.AddComponent<LanguageManager>();
        configRemoteManager = managers.AddComponent<ConfigRemoteManager>();
        dataManager = managers.AddComponent<DataManager>();
        downloadManager = managers.AddComponent<DownloadManager>();
        // These are set after DownloadManager's Awake and OnEnable have run, so those methods see
        // the fields as the serializer left them.
        SetField(downloadManager, "loadingPanelPrefab", new GameObject());
        SetField(downloadManager, "spawnHolder", new GameObject().transform);
        permissionPanel = new GameObject().AddComponent<PermissionPanel>();
        dayAndNight = new GameObject().AddComponent<DayAndNight>();
        for (int i = 0; i < 2; i++)
        {
            dayAndNight.Days.Add(CreateFading());
            dayAndNight.Nights.Add(CreateFading());
        }
    }

    /// <summary>
    /// The CanvasGroup is added first so that FadeScript's GetComponent calls find it; its alpha
    /// starts at 1, fully shown.
    /// </summary>
    private static FadeScript CreateFading()
    {
        GameObject fading = new GameObject();
        fading.AddComponent<CanvasGroup>();
        return fading.AddComponent<FadeScript>();
    }

    /// <summary>
    /// Only private instance fields declared on the target's own type match these flags, so a wrong
    /// or inherited name makes GetField return null and SetValue throw NullReferenceException.
    /// </summary>
    private static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}

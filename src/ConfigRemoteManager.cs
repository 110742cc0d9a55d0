/*
 * Loads settings and interface texts, first from a bundled resource and then from a server, and
 * answers whether buttons are locked for the current school or grade. Start sets defaults and
 * parses the bundled texts, then starts GetRemoteConfig. Only after a successful request does
 * SetRemoteDataToLocalData overwrite those values, so if the request fails the bundled texts and
 * defaults stay in use. The lock checks compare the arrays filled from the remote settings against
 * the school ID and grade level held by ApplicationManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class ConfigRemoteManager : Singleton<ConfigRemoteManager>
{
    /// <summary>
    /// Holds the parsed key/value list from the server; SetRemoteDataToLocalData reads each setting
    /// out of it by remote_key.
    /// </summary>
    [SerializeField] private CaltarelConstants.RemoteConfigs remoteConfigs;
    [SerializeField] private LocalizationTextsList localizationTextsList;
    [SerializeField]
    private string UpdateNumber;

    [SerializeField]
    private string VersionNumber;

    /// <summary>
    /// Set only to true, in SetRemoteDataToLocalData, when the remote update number is above the
    /// app version; nothing here clears it.
    /// </summary>
    [SerializeField]
    internal bool isUpdateRequired;
    [SerializeField]
    internal string IosAppId;

    [SerializeField]
    internal string Win32Url;

    [SerializeField]
    internal string Win64Url;

    [SerializeField]
    private string[] LockButtons_School_IDs;

    [SerializeField]
    private string[] LockButtons_GradeLevels;

    [SerializeField]
    private string[] LockButtons_AfterLesson_School_IDs;

    [SerializeField]
    private string[] LockButtons_AfterLesson_GradeLevels;

    [SerializeField]
    internal bool isWaitSound;
    /// <summary>
    /// Raw JSON array text of the localization entries, taken from the bundled asset and later from
    /// the remote LocalizationTexts value.
    /// </summary>
    private string LocalizationTexts;

    void Start()
    {
        UpdateNumber = "1.0.0";
        VersionNumber = Application.version;
        Debug.Log("<color=yellow>VersionNumber : " + VersionNumber + "</color>");
        IosAppId = "";
        Win32Url = "";
        Win64Url = "";
        // The bundled asset must exist; its texts are used until a remote copy replaces them.
        TextAsset LocalizationTextJsonData = Resources.Load<TextAsset>("LocalizationTexts");
        LocalizationTexts = LocalizationTextJsonData.text;
        // JsonUtility cannot parse a top-level JSON array, so the array is wrapped as the value of
        // a "list" field to match LocalizationTextsList.
        localizationTextsList = JsonUtility.FromJson<LocalizationTextsList>("{\"list\":" + LocalizationTexts + "}");
        StartCoroutine(GetRemoteConfig());
    }

    private IEnumerator GetRemoteConfig()
    {
        Debug.Log("<color=green>Getting Remote Configs...</color>");
        string url = CaltarelConstants.ConfigLink;
        WWWForm form = new WWWForm();
        // The request sends only the language field, so the settings returned depend on the
        // language prefix alone.
        form.AddField(CaltarelConstants.languageField, CaltarelConstants.dbPrefix);
        UnityWebRequest www = UnityWebRequest.Post(url, form);
        yield return www.SendWebRequest();
        string r = www.downloadHandler.text;
        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log("<color=red>Remote Configs remote not done.</color>");
            Debug.Log("<color=red>" + www.error + "</color>");
        }
        else
        {
            Debug.Log("<color=green>Remote Configs remote done.</color>");
            // The response body is a bare array, so it is wrapped the same way as the texts before
            // parsing.
            remoteConfigs = JsonUtility.FromJson<CaltarelConstants.RemoteConfigs>("{\"list\":" + r + "}");
            SetRemoteDataToLocalData();
        }
        www.Dispose();
    }

    /// <summary>
    /// Every key read here must be present in the response, because ToList()[0] throws on no match,
    /// and any settings after that key would then not be applied.
    /// </summary>
    private void SetRemoteDataToLocalData()
    {
        Debug.Log("<color=green>Set Remote Data To Local Data Started!</color>");
        UpdateNumber = remoteConfigs.list.Where(l => l.remote_key == "UpdateNumber").ToList()[0].remote_value;
        Debug.Log("<color=green>UpdateNumber : " + UpdateNumber + "</color>");
        // Both are read as dotted version numbers and compared part by part. For example,
        // UpdateNumber "1.2" is greater than version "1.1.9", so an update is marked as required.
        Version appUpdateNumber = new Version(UpdateNumber);
        Version currentAppVersion = new Version(VersionNumber);
        if (appUpdateNumber > currentAppVersion)
        {
            isUpdateRequired = true;
        }
        IosAppId = remoteConfigs.list.Where(l => l.remote_key == "IosAppId").ToList()[0].remote_value;
        Debug.Log("<color=green>IOS App Id : " + IosAppId + "</color>");
        Win32Url = remoteConfigs.list.Where(l => l.remote_key == "Win32Url").ToList()[0].remote_value;
        Debug.Log("<color=green>Win 32 Url : " + Win32Url + "</color>");
        Win64Url = remoteConfigs.list.Where(l => l.remote_key == "Win64Url").ToList()[0].remote_value;
        Debug.Log("<color=green>Win 64 Url : " + Win64Url + "</color>");
        // The remote texts replace the bundled ones from Start; GetLocalizationText uses whichever
        // list was parsed last.
        LocalizationTexts = remoteConfigs.list.Where(l => l.remote_key == "LocalizationTexts").ToList()[0].remote_value;
        localizationTextsList = JsonUtility.FromJson<LocalizationTextsList>("{\"list\":" + LocalizationTexts + "}");
        Debug.Log("<color=green>Localization Texts : " + LocalizationTexts + "</color>");
        string tempList;
        tempList = remoteConfigs.list.Where(l => l.remote_key == "LockButtons_School_IDs").ToList()[0].remote_value;
        // Entries are split on commas and not trimmed, so the remote value must have no spaces
        // around the commas. For example, "12,15" gives the two IDs "12" and "15".
        LockButtons_School_IDs = tempList.Split(',');
        Debug.Log("<color=green>Lock Buttons School IDs : " + tempList + "</color>");
        tempList = remoteConfigs.list.Where(l => l.remote_key == "LockButtons_GradeLevels").ToList()[0].remote_value;
        LockButtons_GradeLevels = tempList.Split(',');
        Debug.Log("<color=green>Lock Buttons Grade Levels : " + tempList + "</color>");
        tempList = remoteConfigs.list.Where(l => l.remote_key == "LockButtons_AfterLesson_School_IDs").ToList()[0].remote_value;
        LockButtons_AfterLesson_School_IDs = tempList.Split(',');
        Debug.Log("<color=green>Lock Buttons After Lesson School IDs : " + tempList + "</color>");
        tempList = remoteConfigs.list.Where(l => l.remote_key == "LockButtons_AfterLesson_GradeLevels").ToList()[0].remote_value;
        LockButtons_AfterLesson_GradeLevels = tempList.Split(',');
        Debug.Log("<color=green>Lock Buttons After Lesson Grade Levels : " + tempList + "</color>");
        // Only the exact value "1" turns wait sounds on; any other value leaves isWaitSound as it
        // was.
        string waitsounds = remoteConfigs.list.Where(l => l.remote_key == "WaitSounds").ToList()[0].remote_value;
        if (waitsounds == "1")
        {
            isWaitSound = true;
        }
        Debug.Log(string.Format("<color=green>Wait Sounds : {0}</color>", isWaitSound));
        Debug.Log("<color=green>Set Remote Data To Local Data Done!</color>");
    }

    /// <summary>
    /// Returns the text of the first entry whose id equals key, or null when no entry matches.
    /// </summary>
    public string GetLocalizationText(string key)
    {
       
        if (localizationTextsList.list.Where(l => l.id == key).ToList().Count > 0)
        {
            return localizationTextsList.list.Where(l => l.id == key).ToList()[0].text;
        }
        return null;
    }

    /// <summary>
    /// Returns true when any entry equals the current school ID, or when any entry is "0", which
    /// locks every school. For example, {"0"} locks all schools, while {"7","9"} locks only schools
    /// 7 and 9. An empty remote value splits into one empty entry, so nothing is locked. The other
    /// three checks apply the same rule to their own arrays.
    /// </summary>
    public bool IsLockButtonSchool()
    {
        foreach (var item in LockButtons_School_IDs)
        {
            if (item == Singleton<ApplicationManager>.Instance.schoolID.ToString())
            {
                return true;
            }
            else if(item == "0")
            {
                return true;
            }
        }
        return false;
    }

    public bool IsLockButtonGradeLevel()
    {
        foreach (var item in LockButtons_GradeLevels)
        {
            if (item == Singleton<ApplicationManager>.Instance.gradeLevel.ToString())
            {
                return true;
            }
            else if (item == "0")
            {
                return true;
            }
        }
        return false;
    }

    public bool IsLockButtonAfterLessonSchool()
    {
        foreach (var item in LockButtons_AfterLesson_School_IDs)
        {
            if (item == Singleton<ApplicationManager>.Instance.schoolID.ToString())
            {
                return true;
            }
            else if (item == "0")
            {
                return true;
            }
        }
        return false;
    }

    public bool IsLockButtonAfterLessonGradeLevel()
    {
        foreach (var item in LockButtons_AfterLesson_GradeLevels)
        {
            if (item == Singleton<ApplicationManager>.Instance.gradeLevel.ToString())
            {
                return true;
            }
            else if (item == "0")
            {
                return true;
            }
        }
        return false;
    }

    [Serializable]
    private class LocalizationTextsList
    {
        public LocalizationClass[] list;
    }

    [Serializable]
    private class LocalizationClass
    {
        public string id;
        public string text;
    }
}

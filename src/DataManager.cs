/*
 * Keeps the user's lesson records, session records and coin count in one DataClass, saves it as
 * JSON in PlayerPrefs and posts each part to the server. Each change follows the same order:
 * update userData, call SaveUserData, then start a coroutine that uploads the whole list or value.
 * Upload results are only logged, and the local copy is kept either way. GetUserContent fetches
 * existing lesson content for the licence key, or creates fresh data when the server reports none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class DataManager : Singleton<DataManager>
{
    /// <summary>
    /// Raised with false after each saved lesson so that listeners can react to the new record.
    /// </summary>
    public static UnityAction<bool> checkMenues;

    public DataClass userData;

    public void UserDataContentProcess()
    {
        StartCoroutine(GetUserContent());
    }

    public IEnumerator GetUserContent()
    {
        string url = CaltarelConstants.GetUserContentLink;
        WWWForm form = new WWWForm();
        form.AddField(CaltarelConstants.languageField, CaltarelConstants.dbPrefix);
        form.AddField(CaltarelConstants.licenceKeyField, Singleton<ApplicationManager>.Instance.licencekey);
        UnityWebRequest www = UnityWebRequest.Post(url, form);
        yield return www.SendWebRequest();
        string r = www.downloadHandler.text;
        if (www.result == UnityWebRequest.Result.Success)
        {
            // This exact response text leads to new empty data being created, saved, and its empty
            // lesson list uploaded.
            if (r == "ICERIKYOK")
            {
                CreateUserData();
                SaveUserData();
                StartCoroutine(UserDataContentSYNC());
            }
            else
            {
                // Any other successful body is parsed as lesson content and replaces
                // userData.userContent; sessions and coins are left as they are. A failed request
                // changes nothing.
                ContentClass cc = JsonUtility.FromJson<ContentClass>(r);
                userData.userContent = cc;
                SaveUserData();
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Replaces userData entirely, so any records held in memory are dropped; the lists start empty
    /// and coins start at 0.
    /// </summary>
    public void CreateUserData()
    {
        userData = new DataClass();
        userData.userId = Singleton<ApplicationManager>.Instance.licencekey;
        userData.userContent = new ContentClass();
        userData.userContent.list = new List<MenuData>();
        userData.userSession = new SessionClass();
        userData.userSession.list = new List<SessionData>();
        userData.userCoin = 0;
        Debug.Log("<color=yellow>User Local Data Created.</color>");
    }

    /// <summary>
    /// Writes the whole DataClass, including content, sessions and coins, under one PlayerPrefs
    /// key, overwriting the previous save.
    /// </summary>
    public void SaveUserData()
    {
        string r = JsonUtility.ToJson(userData);
        PlayerPrefs.SetString(CaltarelConstants.UserDataPrefs, r);
        Debug.Log("<color=yellow>User Local Data Saved.</color>");
    }

    IEnumerator UserDataContentSYNC()
    {
        Debug.Log("<color=yellow>UserData Lesson Content SYNC Started.</color>");
        // The full lesson list is sent each time, not just the newest record.
        string data = JsonUtility.ToJson(userData.userContent);
        string url = CaltarelConstants.SetUserContent;
        WWWForm form = new WWWForm();
        form.AddField(CaltarelConstants.languageField, CaltarelConstants.dbPrefix);
        form.AddField(CaltarelConstants.licenceKeyField, Singleton<ApplicationManager>.Instance.licencekey);
        form.AddField(CaltarelConstants.userDataField, data);
        UnityWebRequest web = UnityWebRequest.Post(url, form);
        yield return web.SendWebRequest();
        if (web.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("<color=yellow>UserData Lesson Content SYNC Done.</color>");
        }
        else
        {
            Debug.Log("<color=red>UserData Lesson Content SYNC Not Done.</color>");
        }
        web.Dispose();
    }

    public void UserDataSessionProcess(DateTime sessionStartTime)
    {
        // Duration is counted in whole seconds and truncated: a start 90.7 s before now gives sure
        // = 90. Times are stored with DateTime.ToString, so their format follows the current
        // culture.
        DateTime sessionEndTime = DateTime.Now;
        TimeSpan timespan = sessionEndTime.Subtract(sessionStartTime);
        SessionData sd = new SessionData
        {
            baslangic = sessionStartTime.ToString(),
            bitis = sessionEndTime.ToString(),
            sure = (int)timespan.TotalSeconds,
        };
        userData.userSession.list.Add(sd);
        SaveUserData();
        StartCoroutine(UserDataSessionSYNC());
    }

    IEnumerator UserDataSessionSYNC()
    {
        Debug.Log("<color=yellow>UserData Session SYNC Started.</color>");
        // As with lessons, every session recorded so far is uploaded, not only the one just added.
        string data = JsonUtility.ToJson(userData.userSession);
        string url = CaltarelConstants.SetUserSessionContent;
        WWWForm form = new WWWForm();
        form.AddField(CaltarelConstants.languageField, CaltarelConstants.dbPrefix);
        form.AddField(CaltarelConstants.licenceKeyField, Singleton<ApplicationManager>.Instance.licencekey);
        form.AddField(CaltarelConstants.userSessionDataField, data);
        UnityWebRequest web = UnityWebRequest.Post(url, form);
        yield return web.SendWebRequest();
        if (web.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("<color=yellow>UserData Session SYNC Done.</color>");
        }
        else
        {
            Debug.Log("<color=red>UserData Session Not Done.</color>");
        }
        web.Dispose();
    }

    /// <summary>
    /// Replaces the stored coin count rather than adding to it, then saves and uploads the new
    /// total.
    /// </summary>
    public void SetUserCoin(int coin)
    {
        userData.userCoin = coin;
        SaveUserData();
        StartCoroutine(UserDataCoinSYNC());
    }

    IEnumerator UserDataCoinSYNC()
    {
        Debug.Log("<color=yellow>UserData Coin SYNC Started.</color>");
        string url = CaltarelConstants.SetUserCoinContent;
        WWWForm form = new WWWForm();
        form.AddField(CaltarelConstants.languageField, CaltarelConstants.dbPrefix);
        form.AddField(CaltarelConstants.licenceKeyField, Singleton<ApplicationManager>.Instance.licencekey);
        form.AddField(CaltarelConstants.userCoinDataField, userData.userCoin);
        UnityWebRequest web = UnityWebRequest.Post(url, form);
        yield return web.SendWebRequest();
        string r = web.downloadHandler.text;
        Debug.Log(r ?? "");
        if (web.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("<color=yellow>UserData Coin SYNC Done.</color>");
        }
        else
        {
            Debug.Log("<color=red>UserData Coin Not Done.</color>");
        }
        web.Dispose();
    }

    /// <summary>
    /// Needs a saved string under the key and an existing userData. The id, content, session and
    /// coins are copied.
    /// </summary>
    public void LoadUserData()
    {
        string r = PlayerPrefs.GetString(CaltarelConstants.UserDataPrefs);
        DataClass data = JsonUtility.FromJson<DataClass>(r);
        userData.userId = data.userId;
        userData.userContent = data.userContent;
        userData.userContent.list = data.userContent.list;
        userData.userSession = data.userSession;
        userData.userSession.list = data.userSession.list;
        userData.userCoin = data.userCoin;
        Debug.Log("<color=yellow>User Local Data Loaded.</color>");
    }

    /// <summary>
    /// Omitted times default to DateTime.MinValue and seconds to 0. Non-active users return before
    /// anything is recorded. The menu IDs come from MenuManager's current values at call time.
    /// </summary>
    public void SaveLesson(DateTime startTime = new DateTime(), DateTime endTime = new DateTime(), int seconds = 0)
    {
        if (Singleton<ApplicationManager>.Instance.userType != CaltarelConstants.UserType.Active)
        {
            return;
        }
        MenuManager mm = Singleton<MenuManager>.Instance;
        MenuData md = new MenuData { kategori_id = mm.kategoriid, menu_id = mm.menuid, alt_menu_id = mm.altmenuid, en_alt_menu_id = mm.enaltmenuid, baslangic = startTime.ToString(), bitis = endTime.ToString(), sure = seconds };
        userData.userContent.list.Add(md);
        SaveUserData();
        StartCoroutine(UserDataContentSYNC());
        checkMenues?.Invoke(false);
    }

    [Serializable]
    public class DataClass
    {
        public string userId;
        public ContentClass userContent;
        public SessionClass userSession;
        public int userCoin;
    }

    [Serializable]
    public class ContentClass
    {
        public List<MenuData> list;
    }

    [Serializable]
    public class SessionClass
    {
        public List<SessionData> list;
    }

    [Serializable]
    public class MenuData
    {
        public int kategori_id;
        public int menu_id;
        public int alt_menu_id;
        public int en_alt_menu_id;
        public string baslangic;
        public string bitis;
        public int sure;

        /// <summary>
        /// Two records are equal when their four IDs match; times and duration are ignored. Only
        /// these operators are defined, so Equals and List.Contains still compare references.
        /// </summary>
        public static bool operator ==(MenuData m1, MenuData m2)
        {
            return
            m1.kategori_id == m2.kategori_id &&
            m1.menu_id == m2.menu_id &&
            m1.alt_menu_id == m2.alt_menu_id &&
            m1.en_alt_menu_id == m2.en_alt_menu_id;
        }

        public static bool operator !=(MenuData m1, MenuData m2)
        {
            return !(m1 == m2);
        }
    }
    /// <summary>
    /// One app session, with start and end stored as text and its length in seconds.
    /// </summary>
    [Serializable]
    public class SessionData
    {
        public string baslangic;
        public string bitis;
        public int sure;
    }
}

/*
 * Server links, form field names and shared types. Every link is built from serverAddress, which
 * defaults to the server on this machine and which the host can set.
 */
using System;
using System.Collections.Generic;

public static class CaltarelConstants
{
    public static string serverAddress = "http://localhost:8080/";
    public static string ConfigLink => serverAddress + "config";
    public static string GetUserContentLink => serverAddress + "getusercontent";
    public static string SetUserContent => serverAddress + "setusercontent";
    public static string SetUserSessionContent => serverAddress + "setusersessioncontent";
    public static string SetUserCoinContent => serverAddress + "setusercoincontent";
    public static string dataLink => serverAddress + "data";

    public const string languageField = "language";
    public const string licenceKeyField = "licencekey";
    public const string userDataField = "userdata";
    public const string userSessionDataField = "usersessiondata";
    public const string userCoinDataField = "usercoindata";
    public const string dbPrefix = "tr";
    public const string UserDataPrefs = "UserData";

    [Serializable]
    public class RemoteConfigs
    {
        public List<RemoteConfig> list;
    }

    [Serializable]
    public class RemoteConfig
    {
        public string remote_key;
        public string remote_value;
    }

    public enum UserType
    {
        Passive,
        Active
    }

    public enum FileType
    {
        Image,
        Sound
    }

    public enum CaltarelLanguage
    {
        Turkish,
        Arabic
    }

    /// <summary>
    /// One file to download. Two entries are equal when they have the same source and target, so
    /// List.Contains keeps one entry per file.
    /// </summary>
    public class FileClass
    {
        public string isim;
        public string kaynak;
        public string hedef;

        public override bool Equals(object obj)
        {
            return obj is FileClass f && f.kaynak == kaynak && f.hedef == hedef;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(kaynak, hedef);
        }
    }
}

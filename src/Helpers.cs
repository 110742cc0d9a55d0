using System.IO;
using UnityEngine;

public static class Helpers
{
    public static string devicePath;
    public static string urlPath;

    /// <summary>
    /// Points devicePath and urlPath at a lesson folder, creating the device folder if absent.
    /// </summary>
    public static void SetDirectoryPath(string folder)
    {
        devicePath = Application.persistentDataPath + "/" + folder;
        urlPath = CaltarelConstants.dataLink + "/" + folder;
        if (!Directory.Exists(devicePath))
        {
            Directory.CreateDirectory(devicePath);
        }
    }
}

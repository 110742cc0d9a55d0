/// <summary>
/// Singleton whose public fields hold a folder name, a flag and five integer ids.
/// </summary>
public class MenuManager : Singleton<MenuManager>
{
    public string klasorAdi;
    public bool virtualLesson;
    public int kategoriid;
    public int menuid;
    public int altmenuid;
    public int enaltmenuid;
}

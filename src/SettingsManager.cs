/// <summary>
/// Singleton with two flags: downloadContent starts true, aISounds starts false.
/// </summary>
public class SettingsManager : Singleton<SettingsManager>
{
    public bool aISounds;
    public bool downloadContent = true;
}

/// <summary>
/// Singleton holding the content language, Turkish by default as the enum's first value.
/// </summary>
public class LanguageManager : Singleton<LanguageManager>
{
    public CaltarelConstants.CaltarelLanguage caltarelLanguage;
}

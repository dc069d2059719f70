/// <summary>
/// Implemented by anything that refreshes itself when the language changes.
/// </summary>
public interface ILocalized
{
    void ChangeLanguage();
}

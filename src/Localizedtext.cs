/*
 * Keeps a UI Text in the current language. Whatever text the component holds at Awake becomes the
 * Chinese key. Each enable or language change then shows either the key or the dictionary's
 * English entry, falling back to the en field when the dictionary has none.
 */
using UnityEngine;
using UnityEngine.UI;
public class Localizedtext : MonoBehaviour, ILocalized
{
    [TextArea]
    public string cn, en;
    private void Awake()
    {
        cn = GetComponent<Text>().text;
    }
    private void OnEnable()
    {
        Menu.OnLanguageChanged += ChangeLanguage;
        ChangeLanguage();
    }
    private void OnDisable()
    {
        Menu.OnLanguageChanged -= ChangeLanguage;
    }

    public void ChangeLanguage()
    {
        var s = LanguageDic.Instance.GetCurrentLanguage(cn);
        if (!Menu.isCn)
        {
            if (s == "")
            {
                GetComponent<Text>().text = en;
            }
            else
            {
                GetComponent<Text>().text = s;
            }
        }
        else
        {
            GetComponent<Text>().text = cn;
        }
    }

}

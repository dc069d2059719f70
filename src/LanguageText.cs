/*
 * The write-only text setter shows the value as given when Menu.isCn is set, otherwise
 * LanguageDic's current-language lookup of it.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class LanguageText
{
    public Text txt_text;
    public string text
    {
        set
        {
            if (Menu.isCn)
                txt_text.text = value;
            else
                txt_text.text = LanguageDic.Instance.GetCurrentLanguage(value);
        }
    }
}

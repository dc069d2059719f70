/*
 * Holds the Chinese-to-English string table filled in the Inspector and serves it through a static
 * Instance that survives scene loads. Start turns the array into a dictionary, and
 * GetCurrentLanguage returns the key itself in Chinese mode or its English entry otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]
public class CnToEn
{
    [TextArea]
    public string cn;
    [TextArea]
    public string en;
}
public class LanguageDic : MonoBehaviour
{
    public CnToEn[] all;
    public static LanguageDic Instance;
    Dictionary<string, string> CnToEnDic;
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }
        DontDestroyOnLoad(gameObject);
    }
    void Start()
    {
        CnToEnDic = new Dictionary<string, string>();
        foreach (var v in all)
        {
            // For duplicate Chinese keys, the first English entry wins.
            if (!CnToEnDic.ContainsKey(v.cn))
            {
                CnToEnDic.Add(v.cn, v.en);
            }
        }
    }
    //给出中文，给出英文
    public string GetEn(string cn)
    {
        if (CnToEnDic.ContainsKey(cn))
        {
            return CnToEnDic[cn];
        }
        // A missing key gives "", which Localizedtext treats as a cue to use its own en text.
        return "";
    }

    public string GetCurrentLanguage(string cn)
    {
        if (Menu.isCn)
        {
            return cn;
        }
        return GetEn(cn);
    }

}

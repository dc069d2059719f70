/*
 * On start, outside WebGL builds, a coroutine downloads a text file from a fixed address with
 * UnityWebRequest and shows it in the Text component on the same GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class RemoteTXT : MonoBehaviour
{
    string url = "http://www.belvemex.com/message.txt";
	void Start () {
        // WebGL players skip the request entirely, so the Text keeps whatever it already shows.
        if(Application.platform != RuntimePlatform.WebGLPlayer) {
            StartCoroutine(GetRemoteTextContent(url));
        }
    }

    private IEnumerator GetRemoteTextContent(string url)
    {
        // 使用 UnityWebRequest 请求远程内容
        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
            yield return webRequest.SendWebRequest();

            // 检查请求是否成功
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                // On failure the error is only logged and the Text is left unchanged.
                Debug.LogError("请求失败: " + webRequest.error);
            }
            else
            {
                // 下载的文本内容
                byte[] bytes = webRequest.downloadHandler.data;
                // The bytes are decoded with the platform default encoding, not with any charset
                // the response declares.
                string text = System.Text.Encoding.Default.GetString(bytes);
                
                // 将内容放到 Text 组件中
                GetComponent<Text>().text = text;
            }
        }
    }
}

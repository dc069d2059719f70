/*
 * Starts the process as either a dedicated server or a client, depending on the server flag. A
 * client also sets the menu language from the system language and loads scene index 1 once it has
 * started. Both roles subscribe to connection events so that the room manager is told when a
 * client disconnects.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 启动服务器或客户端，并处理客户端断开连接。
/// </summary>
public class ChessNetworkManager : MonoBehaviour
{
    public bool server;
    private void Start()
    {
        if (server)
        {
            NetworkManager.Singleton.OnServerStarted += () =>
            {
                Debug.Log("Server Start!");
            };
            NetworkManager.Singleton.StartServer();
            Application.targetFrameRate = 60;
        }
        else
        {
            // Only simplified Chinese turns isCn on; every other system language turns it off.
            Menu.isCn = Application.systemLanguage == SystemLanguage.ChineseSimplified;
            NetworkManager.Singleton.OnClientStarted += OnClientStart;
            NetworkManager.Singleton.OnClientStopped += OnClientStopped;
            NetworkManager.Singleton.StartClient();
        }
        NetworkManager.Singleton.OnConnectionEvent += OnConnectionEvent;
    }
    void OnClientStart()
    {
        Debug.Log("Client Start");
        SceneManager.LoadScene(1);
    }
    void OnClientStopped(bool e)
    {
    }
    void OnConnectionEvent(NetworkManager m, ConnectionEventData data)
    {
        if (data.EventType == ConnectionEvent.ClientDisconnected)
        {
            // Hands the departing client's id to the ChessRoomManager found in the scene.
            FindFirstObjectByType<ChessRoomManager>().ClientDisconnected(data.ClientId);
        }
    }

}

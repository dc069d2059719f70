/*
 * Relays named game messages between players in the same room over Netcode. A client packs its
 * parameters into a NetworkParas string and calls a server RPC with its own client id. The server
 * asks ChessRoomManager for the other players' ids and sends the message to each of them through a
 * targeted RPC. On each receiving client, that RPC raises the static OnMessageReceived event.
 * Instance is set in Awake, so it refers to the most recently awoken instance, and offline mode
 * stops messages on the sending side.
 */
using UnityEngine;
using Unity.Netcode;
using System;
using UnityEngine.Events;
using Random = UnityEngine.Random;



/// <summary>
/// 本脚本负责网络交互消息。
/// </summary>
public class ChessMessageManager : NetworkBehaviour
{
    public static ChessMessageManager Instance;
    public static UnityEvent<ChessGameType, string, NetworkParas> OnMessageReceived = new UnityEvent<ChessGameType, string, NetworkParas>();
    private void Awake()
    {
        Instance = this;
    }
    //在客户端调用的函数。本质上是向服务端发送消息。
    public void SendMessageToRoomPlayer(string funcName, params object[] p)
    {
        if (GameManagerBase.offlineMode) return;//在离线模式下不会给其他成员发送消息。

        SendMessageToRoomPlayer(funcName, new NetworkParas(p).GetStr());
    }
    public void SendMessageToRoomPlayer(string funcName, string message)
    {
        if (GameManagerBase.offlineMode) return;
        // The game type comes from whichever GameManagerBase is found in the scene and travels
        // with the message so receivers can tell which game it belongs to.
        ChessGameType gameType = FindAnyObjectByType<GameManagerBase>().gameType;
        SendMessageViaServerRpc(NetworkManager.Singleton.LocalClientId, gameType, funcName, message);
    }
    //服务器消息。由客户端发送消息至服务器，再转发给同一房间的其他玩家，不含自己。
    [ServerRpc(RequireOwnership = false)]
    private void SendMessageViaServerRpc(ulong id, ChessGameType gType, string funcName, string message)
    {
        var others = FindFirstObjectByType<ChessRoomManager>().GetRoomOtherPlayerId(id);
        // A null list means there is nobody else to notify, so nothing is sent.
        if (others == null) return;
        foreach (var other in others)
        {
            // RpcTarget.Single with Temp usage builds a one-off target addressing exactly that
            // client id.
            SendMessageToClientRpc(gType, funcName, message, RpcTarget.Single(other, RpcTargetUse.Temp));
        }
    }
    [ClientRpc]
    private void SendMessageToClientRpc(ulong id, ChessGameType gType, string funcName, string message)
    {
        Debug.Log($"{id},{funcName},{gType},{message}");
        // When a game type is given, the message is dropped unless a room of that type is found in
        // the local room list.
        if (gType != ChessGameType.None)
        {
            RoomInfo roomInfo = FindFirstObjectByType<ChessRoomManager>().roomInfos.Find(v => v.roomUnique.type == gType);
            if (roomInfo == null) return;
        }
        
        OnMessageReceived.Invoke(gType, funcName, new NetworkParas(message));
    }
    [Rpc(SendTo.SpecifiedInParams)]
    public void SendMessageToClientRpc(ChessGameType gType, string funcName, string message, RpcParams rpcParams)
    {
        OnMessageReceived.Invoke(gType, funcName, new NetworkParas(message));
    }

}

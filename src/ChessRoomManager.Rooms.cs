/*
 * Server-side matchmaking: a client's join request either fills the first free seat of a matching
 * waiting room or creates a new one, and a full room is switched to Start and every seat is told
 * to load the game. The leave request frees a seat, and the last one out removes the room. The
 * client RPCs store the room in myRoom before anything else, so later code can read it.
 */
using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class ChessRoomManager
{
    //把用户安排进同类等待中的房间，没有则新建。房间满员（单人房间立即）就开始游戏。
    [Rpc(SendTo.Server)]
    public void JoinOrCreateRoomServerRpc(RoomUnique roomUnique, ulong user, string userName, int maxPlayer, RpcParams rpcParams = default)
    {
        // The request is dropped silently unless the user id is the sender's own and it is logged
        // in under exactly this name.
        if (user != rpcParams.Receive.SenderClientId || !userIdToUserName.TryGetValue(user, out string loggedIn) || loggedIn != userName)
        {
            return;
        }
        // A seat holding 0 is free; a user already in a room is never matched into it a second
        // time.
        RoomInfo room = roomInfos.Find(v => v.roomState == RoomState.Wait && v.roomUnique == roomUnique
            && v.maxPlayer == maxPlayer && v.players.Contains(0UL) && !v.players.Contains(user));
        if (room == null)
        {
            room = new RoomInfo(roomUnique, maxPlayer, user);
            room.SetNameAndScoreInfo(0, userName);
            roomInfos.Add(room);
            // Temp targets only the requesting client.
            RoomCreatedClientRpc(room, RpcTarget.Single(user, RpcTargetUse.Temp));
        }
        else
        {
            int seat = Array.IndexOf(room.players, 0UL);
            room.players[seat] = user;
            room.SetNameAndScoreInfo(seat, userName);
            RoomJoinedClientRpc(room, RpcTarget.Single(user, RpcTargetUse.Temp));
        }
        // The room starts once PlayerCurrent reaches maxPlayer, whichever branch filled the seat.
        if (room.PlayerCurrent() == room.maxPlayer)
        {
            room.roomState = RoomState.Start;
            room.startGameTime = Time.time;
            foreach (var player in room.players)
            {
                StartGameClientRpc(room, RpcTarget.Single(player, RpcTargetUse.Temp));
            }
        }
    }
    [Rpc(SendTo.Server)]
    public void UserLeaveRoomServerRpc(ulong user, UserLeaveRoomReason reason, RpcParams rpcParams = default)
    {
        if (user != rpcParams.Receive.SenderClientId)
        {
            return;
        }
        RoomInfo room = roomInfos.Find(v => v.players.Contains(user));
        if (room == null)
        {
            return;
        }
        // Quitting the match is allowed only while the room is still waiting.
        if (reason == UserLeaveRoomReason.QuitMatch && room.roomState != RoomState.Wait)
        {
            return;
        }
        if (reason == UserLeaveRoomReason.FinishGame)
        {
            // A closed room no longer matches the Wait filter above, so nobody can join it again.
            room.roomState = RoomState.Closed;
        }
        int seat = Array.IndexOf(room.players, user);
        room.players[seat] = 0;
        room.SetNameAndScoreInfo(seat, "");
        // When nobody is left, the room is dropped, and each seat from 1 upward that holds aiID
        // hands its recorded name back to ReturnAI.
        if (room.PlayerCurrent() == 0)
        {
            roomInfos.Remove(room);
            for (int i = 1; i < room.maxPlayer; i++)
            {
                if (room.players[i] == aiID)
                {
                    DBManager.Instance.ReturnAI(room.GetName(i));
                }
            }
        }
    }
    [Rpc(SendTo.SpecifiedInParams)]
    public void RoomCreatedClientRpc(RoomInfo room, RpcParams user)
    {
        // myRoom is set before the event, so handlers can already read it.
        myRoom = room;
        RoomCreated?.Invoke(room);
    }
    [Rpc(SendTo.SpecifiedInParams)]
    public void RoomJoinedClientRpc(RoomInfo room, RpcParams user)
    {
        myRoom = room;
        RoomJoined?.Invoke(room);
    }
    [Rpc(SendTo.SpecifiedInParams)]
    public void StartGameWithAIClientRpc(RoomInfo room, RpcParams user)
    {
        StartGame(room);
    }
    [Rpc(SendTo.SpecifiedInParams)]
    public void StartGameClientRpc(RoomInfo room, RpcParams user)
    {
        StartGame(room);
    }
    //游戏场景按ChessGameType命名
    void StartGame(RoomInfo room)
    {
        myRoom = room;
        // For example, a room of type Go_12 loads the scene named "Go_12".
        SceneManager.LoadScene(room.roomUnique.type.ToString());
    }
}

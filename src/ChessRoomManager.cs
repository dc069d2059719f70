/*
 * Keeps the server's list of chess rooms and the local client's current room, and passes room
 * events over Netcode RPCs. On the server, Start launches two loops: one drops the names of
 * clients no longer connected every 3 seconds, the other fills eligible waiting rooms with AI
 * opponents each second. Update broadcasts player counts every 1.5 seconds. Clients ask for a room
 * through JoinRandomOrCreateRoom and leave through LocalUserLeaveRoom. ClientDisconnected scores
 * abandoned games and forces the remaining players out. Seats hold client IDs, with 0 as an empty
 * seat and aiID as an AI seat.
 */
using AYellowpaper.SerializedCollections;
using Leguar.TotalJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using static Unity.Collections.AllocatorManager;

public partial class ChessRoomManager : NetworkBehaviour
{
    /// <summary>
    /// Built once when the class loads. It lists each game type except None at the t_10min_60s time
    /// limit, and it is the fixed set of entries that ServerSendGameUserCount adds pseudo-random
    /// counts to.
    /// </summary>
    static List<RoomUnique> cachedRoom60s = PrecomputeRoom60s();
    /// <summary>
    /// Value stored in RoomInfo.players for AI seats; checks against it keep AI seats out of RPC
    /// targets, score changes and the other-player list.
    /// </summary>
    private static ulong aiID = ulong.MaxValue;

    public UnityEvent<RoomInfo> RoomCreated;
    public UnityEvent<RoomInfo> RoomJoined;
    public UnityEvent<string> RoomCreateFailed;
    public UnityEvent<string> RoomJoinFailed;

    public enum UserLeaveRoomReason
    {
        FinishGame,
        QuitMatch
    }
    public RoomInfo myRoom;
    /// <summary>
    /// Returns 0 both when there is no room and when the local client is not seated, so a 0 result
    /// does not prove the client sits in seat 0.
    /// </summary>
    public int MyIndexInRoom
    {
        get
        {
            if (myRoom == null || myRoom.players == null)
            {
                return 0;
            }
            for (int i = 0; i < myRoom.players.Length; i++)
            {
                if (myRoom.players[i] == NetworkManager.Singleton.LocalClientId)
                {
                    return i;
                }
            }
            return 0;
        }
    }
    /// <summary>
    /// Unlike MyIndexInRoom, this reports a missing player as -1, and myRoom must be non-null
    /// before calling it.
    /// </summary>
    public int PlayerIndexInRoom(ulong player)
    {
        for (int i = 0; i < myRoom.players.Length; i++)
        {
            if (myRoom.players[i] == player)
            {
                return i;
            }
        }
        return -1;
    }
    public ulong MyClientID { get { return NetworkManager.Singleton.LocalClientId;} }
    /// <summary>
    /// Assumes a two-seat room: (index + 1) % 2 maps seat 0 to 1 and seat 1 to 0.
    /// </summary>
    public ulong TwoPlayerRoomOtherClientID
    {
        get { int index = MyIndexInRoom; index += 1; index %= 2; return myRoom.players[index]; }
    }
    /// <summary>
    /// Server-side map from client ID to user name, read for score changes and AI-room seat names;
    /// entries are pruned by ServerCheckUserOnline and ClientDisconnected.
    /// </summary>
    public SerializedDictionary<ulong, string> userIdToUserName = new SerializedDictionary<ulong, string>();
    public List<RoomInfo> roomInfos = new();
    /// <summary>
    /// Time of the last request that IsWaitingServer let through.
    /// </summary>
    float sendServerTime;
    private float lastSendTime;
    /// <summary>
    /// The getter has a side effect: if more than 1 second has passed since the last allowed
    /// request, it records the current time and returns false, otherwise it returns true; e.g.
    /// calls at 10.0s, 10.6s and 11.1s give false, true, false.
    /// </summary>
    private bool IsWaitingServer
    {
        get
        {
            if (Time.time - sendServerTime > 1f)
            {
                sendServerTime = Time.time;
                return false;
            }
            else
            {
                return true;
            }
        }
    }
    public static ChessRoomManager Instance;
    /// <summary>
    /// The last instance to wake becomes the singleton, and DontDestroyOnLoad keeps it alive across
    /// the LoadScene(1) calls made on disconnect and forced leave.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
    void Start()
    {
        RoomCreated.AddListener(r =>
        {
            Debug.Log("Room Created" + r.roomID);
        });
        RoomCreateFailed.AddListener(r =>
        {
            Debug.Log(r);
        });
        RoomJoined.AddListener(r =>
        {
            Debug.Log("Room Joined:" + r.roomID);
        });
        RoomJoinFailed.AddListener(r =>
        {
            Debug.Log(r);
        });
        // Only the server runs the room maintenance loops.
        if (IsServer)
        {
            StartCoroutine(CheckAIMode());
            StartCoroutine(ServerCheckUserOnline());
        }
    }
    IEnumerator ServerCheckUserOnline()
    {
        while (true)
        {
            yield return new WaitForSeconds(3f);
            var ids = userIdToUserName.Keys;
            // Expired IDs are gathered first and removed afterwards, so the dictionary is not
            // changed while its keys are being enumerated.
            List<ulong> removes = new();
            foreach (var item in ids)
            {
                if (!NetworkManager.Singleton.ConnectedClientsIds.Contains(item))
                {
                    removes.Add(item);
                }
            }
            foreach (var item in removes)
            {
                userIdToUserName.Remove(item);
            }
        }
    }


    /// <summary>
    /// Each second, a waiting t_10min_60s room with exactly one player that is at least 5 seconds
    /// old becomes an AI game. Other seats up to maxPlayer get aiID and a name from
    /// DBManager.GetRandomAI, the room is marked started, and only the human is told via
    /// StartGameWithAIClientRpc.
    /// </summary>
    IEnumerator CheckAIMode()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            foreach (var item in roomInfos)
            {
                if (item.roomState == RoomState.Wait
                    && item.PlayerCurrent() == 1
                    && item.roomUnique.timeLimitType == TimeLimitType.t_10min_60s
                    && Time.time - item.createTime >= 5f)
                {
                    //留下的玩家不在第一个座位时，先让他坐到第一个座位
                    int seat = Array.FindIndex(item.players, v => v != 0);
                    // seat is -1 if no seat is filled and 0 if the player already sits first; only
                    // a later seat is moved, and its name info is copied along with it.
                    if (seat > 0)
                    {
                        item.players[0] = item.players[seat];
                        item.SetNameAndScoreInfo(0, userIdToUserName[item.players[0]]);
                    }
                    for (int i = 1; i < item.maxPlayer; i++)
                    {
                        string name = DBManager.Instance.GetRandomAI();
                        item.players[i] = ChessRoomManager.aiID;
                        item.SetNameAndScoreInfo(i, name);
                    }
                    item.isAI = true;
                    // startGameTime feeds the 300-second rule in ClientDisconnected.
                    item.startGameTime = Time.time;
                    item.roomState = RoomState.Start;
                    StartGameWithAIClientRpc(item, RpcTarget.Single(item.players[0], RpcTargetUse.Temp));
                }
            }
        }
    }
    /// <summary>
    /// Adds four entries per base setup, each Add following one flag change: first with neither
    /// flag set, then after setting isMini, then after setting isCoorp, then after clearing isMini.
    /// Loop_Go_Hole repeats this for mapId 0 to 3, giving 16 entries; every other type except None
    /// gives 4.
    /// </summary>
    static List<RoomUnique> PrecomputeRoom60s()
    {
        var result = new List<RoomUnique>();
        foreach (ChessGameType type in Enum.GetValues(typeof(ChessGameType)))
        {
            if (type == ChessGameType.None)
            {
                continue;
            }
            if (type == ChessGameType.Loop_Go_Hole)
            {
                for (int i = 0; i < 4; i++)
                {
                    var roomUnique = new RoomUnique()
                    {
                        mapId = i,
                        type = type,
                        timeLimitType = TimeLimitType.t_10min_60s
                    };
                    result.Add(roomUnique);
                    roomUnique.isMini = true;
                    result.Add(roomUnique);
                    roomUnique.isCoorp = true;
                    result.Add(roomUnique);
                    roomUnique.isMini = false;
                    result.Add(roomUnique);
                }
            }
            else
            {
                var roomUnique = new RoomUnique()
                {
                    type = type,
                    timeLimitType = TimeLimitType.t_10min_60s
                };
                result.Add(roomUnique);
                roomUnique.isMini = true;
                result.Add(roomUnique);
                roomUnique.isCoorp = true;
                result.Add(roomUnique);
                roomUnique.isMini = false;
                result.Add(roomUnique);
            }
        }
        return result;
    }
    /// <summary>
    /// Builds the per-setup player counts that are sent to clients as "Query" messages; returns
    /// early without sending if the network manager or its client list is missing.
    /// </summary>
    void ServerSendGameUserCount()
    {
        List<UserCountInGame> result = new List<UserCountInGame>();
        if (NetworkManager.Singleton == null)
        {
            return;
        }
        if (NetworkManager.Singleton.ConnectedClients == null)
        {
            return;
        }
        List<RoomInfo> startingRooms = roomInfos.Where(v => v.roomState == RoomState.Start).ToList();
        List<RoomInfo> waitJoinRoom = roomInfos.Where(v => v.roomState == RoomState.Wait).ToList();
        List<ulong> sentClients = new List<ulong>();

        // Started rooms count as full: each adds maxPlayer to the one entry kept per equal
        // roomUnique.
        foreach (RoomInfo roomInfo in startingRooms)
        {
            bool exist = false;
            foreach (var item in result)
            {
                if (roomInfo.roomUnique == item.roomUnique)
                {
                    exist = true;
                    item.count += roomInfo.maxPlayer;
                    break;
                }
            }
            if (!exist)
            {
                result.Add(new UserCountInGame(roomInfo.roomUnique) { count = roomInfo.maxPlayer });
            }
        }
        // Each cached setup gets 30 plus Random.Next(-7, 8), so 23 to 37, seeded by the current
        // minute plus its list index. The added value therefore stays fixed within a minute; e.g.
        // minute 14 at index 2 always seeds 16.
        int roomIndex = 0;
        foreach (RoomUnique roomUnique in cachedRoom60s)
        {
            bool exist = false;
            foreach (var item in result)
            {
                if (item.roomUnique == roomUnique)
                {
                    int v = 30;
                    System.Random r = new System.Random(DateTime.Now.Minute + roomIndex);
                    v += r.Next(-7, 8);
                    item.count += v;
                    exist = true;
                }
            }
            if (!exist)
            {
                var userCountInGame = new UserCountInGame();
                userCountInGame.roomUnique = roomUnique;
                int v = 30;
                System.Random r = new System.Random(DateTime.Now.Minute + roomIndex);
                v += r.Next(-7, 8);
                userCountInGame.count += v;
                result.Add(userCountInGame);
            }
            roomIndex++;
        }
        // Waiting rooms add only the players currently seated.
        foreach (RoomInfo roomInfo in waitJoinRoom)
        {
            bool exist = false;
            foreach (var item in result)
            {
                if (roomInfo.roomUnique == item.roomUnique)
                {
                    exist = true;
                    item.count += roomInfo.PlayerCurrent();
                    break;
                }
            }
            if (!exist)
            {
                result.Add(new UserCountInGame(roomInfo.roomUnique) { count = roomInfo.PlayerCurrent() });
            }
        }
        int total = 0;
        foreach (var item in result)
        {
            total += item.count;
        }
        // The grand total goes in at index 0 with a default roomUnique, so clients receive it as
        // the first element.
        result.Insert(0, new UserCountInGame() { count = total });
        // Players in a started room receive only their own setup's entry; sentClients records them
        // so that the full list below goes only to everyone else.
        foreach (var roomInfo in startingRooms)
        {
            //不是ai
            foreach (var item in roomInfo.players)
            {
                if (item != 0 && item!=ChessRoomManager.aiID)
                {
                    sentClients.Add(item);
                    var tosend = result.Where(d => d.roomUnique == roomInfo.roomUnique).FirstOrDefault();
                    var finalSend = new List<UserCountInGame>();
                    finalSend.Add(tosend);
                    NetworkParas paras = new(JArray.Serialize(finalSend));
                    ChessMessageManager.Instance.SendMessageToClientRpc(ChessGameType.None, "Query", paras.GetStr(), RpcTarget.Single(item, RpcTargetUse.Temp));
                }
            }
        }
        // Serialized once and reused for each remaining connected client.
        var sendString = JArray.Serialize(result);
        foreach (var item in NetworkManager.Singleton.ConnectedClientsIds)
        {
            if (!sentClients.Contains(item))
            {
                ChessMessageManager.Instance.SendMessageToClientRpc(ChessGameType.None, "Query", new NetworkParas(sendString).GetStr(), RpcTarget.Single(item, RpcTargetUse.Temp));
            }
        }
    }
    /// <summary>
    /// The server sends the count broadcast at most once every 1.5 seconds.
    /// </summary>
    void Update()
    {
        if (IsServer)
        {
            if (Time.time - lastSendTime > 1.5f)
            {
                lastSendTime = Time.time;
                ServerSendGameUserCount();
            }
        }
    }
    //得到该客户端用户所在的房间里的别的用户的id
    public List<ulong> GetRoomOtherPlayerId(ulong sender)
    {
        // Returns null when the sender sits in no room; otherwise it returns the room's other
        // seats minus empty (0) and AI entries.
        foreach (var item in roomInfos)
        {
            if (item.players.Contains(sender))
            {
                List<ulong> result = new List<ulong>(item.players);
                result.Remove(sender);
                result.RemoveAll(v => v == 0 || v == aiID);
                return result;
            }
        }
        return null;
    }
    /// <summary>
    /// On the server, resolves the leaving user's room and name mapping; on a client, resets to
    /// scene 1.
    /// </summary>
    public void ClientDisconnected(ulong user)
    {
        if (IsServer)
        {
            Debug.Log("ClientDisconnected ID:" + user + ".Current User Count:" + NetworkManager.Singleton.ConnectedClients.Count);
            // Only the first room containing the user is handled.
            RoomInfo willRemove = roomInfos.Where(v => v.players.Contains(user)).FirstOrDefault();
            if (willRemove != null)
            {
                //对局中用户主动掉线要算
                if (willRemove.roomState != RoomState.Wait)
                {
                    if (willRemove.roomState == RoomState.Start)
                    {
                        // Single-player rooms skip scoring. The leaver gets ScoreChange with -1,
                        // and the others gain 1 only if the game had more than 20 steps or ran
                        // over 300 seconds; e.g. 15 steps at 400s still rewards them, while 15
                        // steps at 200s does not.
                        if (willRemove.maxPlayer > 1)
                        {
                            DBManager.Instance.ScoreChange(userIdToUserName[user], (int)willRemove.roomUnique.type, -1, 0, 0, 0);
                            float gameTime = Time.time - willRemove.startGameTime;
                            if (willRemove.totalSteps > 20 || gameTime > 300f)
                            {
                                foreach (var item in willRemove.players)
                                {
                                    if (item != user && item != ChessRoomManager.aiID)
                                    {
                                        DBManager.Instance.ScoreChange(userIdToUserName[item], (int)willRemove.roomUnique.type, 1, 0, 0, 0);
                                    }
                                }
                            }
                        }
                    }
                    // Any non-waiting room is removed outright. AI names in seats 1 and up go back
                    // to DBManager, and each remaining human is sent ForceLeaveRoomClientRpc.
                    roomInfos.Remove(willRemove);
                    for (int i = 1; i < willRemove.maxPlayer; i++)
                    {
                        if (willRemove.players[i] == aiID)
                        {
                            DBManager.Instance.ReturnAI(willRemove.GetName(i));
                        }
                    }
                    foreach (var item in willRemove.players)
                    {
                        if (item != user && item != ChessRoomManager.aiID)
                        {
                            ForceLeaveRoomClientRpc(RpcTarget.Single(item, RpcTargetUse.Temp));
                        }
                    }
                }
                //等待中用户掉线
                else if (willRemove.roomState == RoomState.Wait)
                {
                    int playerIndexToRemove = -1;
                    for (int i = 0; i < willRemove.players.Length; i++)
                    {
                        if (willRemove.players[i] == user)
                        {
                            playerIndexToRemove = i;
                            break;
                        }
                    }
                    // In a waiting room the seat is cleared to 0 with an empty name, and the room
                    // is deleted once nobody is left in it.
                    if (playerIndexToRemove != -1)
                    {
                        willRemove.players[playerIndexToRemove] = 0;
                        willRemove.SetNameAndScoreInfo(playerIndexToRemove, "");
                        if (willRemove.PlayerCurrent() == 0)
                        {
                            roomInfos.Remove(willRemove);
                            for (int i = 1; i < willRemove.maxPlayer; i++)
                            {
                                if (willRemove.players[i] == aiID)
                                {
                                    DBManager.Instance.ReturnAI(willRemove.GetName(i));
                                }
                            }
                        }
                    }
                }
            }
            // The name mapping is dropped whether or not the user was in a room.
            if (userIdToUserName.ContainsKey(user))
            {
                userIdToUserName.Remove(user);
            }
        }
        else
        {
            // On a client, local room state is cleared and scene 1 is loaded.
            myRoom = null;
            SceneManager.LoadScene(1);
        }
    }
    /// <summary>
    /// Tells the server the reason and clears myRoom at once, without waiting for a reply.
    /// </summary>
    public void LocalUserLeaveRoom(UserLeaveRoomReason reason = UserLeaveRoomReason.FinishGame)
    {
        UserLeaveRoomServerRpc(NetworkManager.Singleton.LocalClientId, reason);
        myRoom = null;
    }
    [Rpc(SendTo.Server)]
    public void StepAddServerRpc(ulong user, RpcParams rpcParams = default)
    {
        // Ignores calls where the claimed user differs from the actual sender, so a client can
        // only count steps for itself.
        if (user != rpcParams.Receive.SenderClientId)
        {
            return;
        }
        RoomInfo found = null;
        foreach (var item in roomInfos)
        {
            if (item.players.Contains(user))
            {
                found = item;
                break;
            }
        }
        if (found != null)
        {
            // totalSteps drives the more-than-20-steps rule applied when a player disconnects.
            found.totalSteps++;
        }
    }
    /// <summary>
    /// Returns true only when a request was sent. The caller must be a client, outside
    /// IsWaitingServer's 1-second window, with a local user, and not already in a room with a
    /// nonzero roomID. Whether the join or create succeeds is not known here.
    /// </summary>
    public bool JoinRandomOrCreateRoom(RoomUnique roomUnique, int maxPlayer = 2)
    {
        if (IsClient == false)
        {
            Debug.LogError("!Client");
            return false;
        }
        // Evaluated only after the client check passes, and a false result starts a new 1-second
        // window.
        if (IsWaitingServer)
        {
            Debug.LogError("waiting server");
            return false;
        }
        if (User.localUser == null)
        {
            Debug.LogError("localUser null");
            return false;
        }
        // A room whose roomID is 0 counts as no room.
        if (myRoom == null || (myRoom != null && myRoom.roomID == 0))
        {
            JoinOrCreateRoomServerRpc(roomUnique, NetworkManager.Singleton.LocalClientId,User.localUser.UserName, maxPlayer);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Runs only on the client named in the RpcParams and raises RoomJoinFailed with the server's
    /// message.
    /// </summary>
    [Rpc(SendTo.SpecifiedInParams)]
    public void JoinFailedClientRpc(string error, RpcParams user)
    {
        RoomJoinFailed?.Invoke(error);
    }
    [Rpc(SendTo.SpecifiedInParams)]
    public void CreateFailedClientRpc(string error, RpcParams user)
    {
        RoomCreateFailed?.Invoke(error);
    }
    /// <summary>
    /// Called by ClientDisconnected to eject the remaining humans when a non-waiting room is
    /// closed.
    /// </summary>
    [Rpc(SendTo.SpecifiedInParams)]
    public void ForceLeaveRoomClientRpc(RpcParams user)
    {
        myRoom = null;
        SceneManager.LoadScene(1);
    }
}

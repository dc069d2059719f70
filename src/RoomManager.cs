/*
 * Defines the data that describes a game room and how it is sent over the network. RoomUnique
 * groups the settings that make two rooms match (game type, isMini, isCoorp, map and time limit),
 * with value equality and a matching hash. RoomInfo holds one room's id, state, seat array of
 * client ids, timing, and a name and score for each of up to four seats. RoomInfo is serialized
 * field by field, so both ends must read and write in the same order. Names and scores are filled
 * in from DBManager when a player takes a seat.
 */
using UnityEngine;
using System.Linq;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine.SceneManagement;
using Random = System.Random;

/// <summary>
/// Wait and Start are aliases with the same underlying values as Preparing and Playing, so
/// comparisons treat them as identical.
/// </summary>
public enum RoomState { Preparing, Playing, Closed, Wait = Preparing, Start = Playing }

[System.Serializable]
public struct RoomUnique : INetworkSerializable
{
    public ChessGameType type;
    public bool isMini;
    public bool isCoorp;
    public int mapId;
    public TimeLimitType timeLimitType;
    /// <summary>
    /// All five fields must match; GetHashCode combines the same five, so equal values hash equally
    /// and dictionary or set lookups stay consistent.
    /// </summary>
    public static bool operator== (RoomUnique left, RoomUnique right)
    {
        return left.timeLimitType == right.timeLimitType &&
            left.type == right.type && left.isMini == right.isMini && left.isCoorp == right.isCoorp && left.mapId == right.mapId;
    }
    public static bool operator!= (RoomUnique left, RoomUnique right)
    {
        return !(left == right);
    }
    public override bool Equals(object obj)
    {
        if (obj is RoomUnique a)
        {
            return this == a;
        }
        return false;
    }
    public override int GetHashCode()
    {
        return System.HashCode.Combine(type, isMini, isCoorp, mapId, timeLimitType);
    }
    /// <summary>
    /// The order of these calls is the wire format; the same method both writes and reads, so any
    /// new field has to be added here in one fixed position.
    /// </summary>
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref type);
        serializer.SerializeValue(ref isMini);
        serializer.SerializeValue(ref isCoorp);
        serializer.SerializeValue(ref mapId);
        serializer.SerializeValue(ref timeLimitType);
    }
}
/// <summary>
/// 房间的真正信息。全局变量roomInfos负责记录所有房间的真正信息。
/// </summary>
[System.Serializable]
public class RoomInfo : INetworkSerializable
{
    public int roomID;//房间编号，可用于查找房间。
    public RoomUnique roomUnique;//特征数据
    public RoomState roomState;//房间状态
    public int maxPlayer;//最大玩家数量
    public ulong[] players;//绑定清单
    public float startGameTime;//开始游戏的时间，0表示未开始
    public float createTime;
    public int totalSteps;
    public bool isAI;//是否是AI
    private FixedString128Bytes player1Name;
    private FixedString128Bytes player2Name;
    private FixedString128Bytes player3Name;
    private FixedString128Bytes player4Name;
    private UserGameScoreStruct player1Score;
    private UserGameScoreStruct player2Score;
    private UserGameScoreStruct player3Score;
    private UserGameScoreStruct player4Score;
    /// <summary>
    /// Seat value reserved for an AI opponent; PlayerCurrent excludes it, along with 0 for an empty
    /// seat, when counting humans.
    /// </summary>
    static ulong aiID = ulong.MaxValue;
    public RoomInfo() { }
    public RoomInfo(RoomUnique unique, int maxPlayer, ulong p1, bool ai = false)
    {
        // The id is taken from this object's default reference-based hash code, not from the room
        // settings.
        roomID = GetHashCode();
        roomUnique = unique;
        this.maxPlayer = maxPlayer;
        // Seats are indexed 0 to maxPlayer-1; seat 0 is the creator and the rest start at 0, the
        // empty value.
        players = new ulong[maxPlayer];
        players[0] = p1;
        isAI = ai;
        createTime = Time.time;
    }
    /// <summary>
    /// Example: players {5, 0, ulong.MaxValue, 7} gives 2, because the empty seat and the AI seat
    /// are skipped.
    /// </summary>
    public int PlayerCurrent()
    {
        return players.Where(v=> v!=0 && v!=aiID).Count();
    }
    /// <summary>
    /// Seats outside 0 to 3 return null here, whereas GetName returns an empty string for them.
    /// </summary>
    public UserGameScore GetScore(int seat)
    {
        switch (seat)
        {
            case 0: return player1Score.ConvertToClass();
            case 1: return player2Score.ConvertToClass();
            case 2: return player3Score.ConvertToClass();
            case 3: return player4Score.ConvertToClass();
        }
        return null;
    }
    public string GetName(int seat)
    {
        switch (seat)
        {
            case 0: return player1Name.ToString();
            case 1: return player2Name.ToString();
            case 2: return player3Name.ToString();
            case 3: return player4Name.ToString();
            default: return "";
        }
    }
    public void SetNameAndScoreInfo(int seat, string userName)
    {
        // An empty name clears that seat's name, resets its score to default and skips the
        // database.
        if (userName == "")
        {
            switch (seat)
            {
                case 0: player1Name = ""; player1Score = default; break;
                case 1: player2Name = ""; player2Score = default; break;
                case 2: player3Name = ""; player3Score = default; break;
                case 3: player4Name = ""; player4Score = default; break;
            }
            return;
        }
        // Looks up the display name and the score for this room's game type; a seat outside 0 to 3
        // still queries the database but stores nothing.
        User u = DBManager.Instance.GetUserInfo(userName);
        switch (seat)
        {
            case 0: player1Name = u.Name; player1Score.Set(DBManager.Instance.GetUserGameScore(roomUnique.type, userName)); break;
            case 1: player2Name = u.Name; player2Score.Set(DBManager.Instance.GetUserGameScore(roomUnique.type, userName)); break;
            case 2: player3Name = u.Name; player3Score.Set(DBManager.Instance.GetUserGameScore(roomUnique.type, userName)); break;
            case 3: player4Name = u.Name; player4Score.Set(DBManager.Instance.GetUserGameScore(roomUnique.type, userName)); break;
        }
    }
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref roomID);
        serializer.SerializeValue(ref roomUnique);
        serializer.SerializeValue(ref roomState);
        serializer.SerializeValue(ref maxPlayer);
        serializer.SerializeValue(ref totalSteps);
        serializer.SerializeValue(ref startGameTime);
        serializer.SerializeValue(ref createTime);
        serializer.SerializeValue(ref player1Score);
        serializer.SerializeValue(ref player2Score);
        serializer.SerializeValue(ref player3Score);
        serializer.SerializeValue(ref player4Score);
        // The array goes through SerializeValue together with its length, so the receiver rebuilds
        // players at the size that was sent.
        serializer.SerializeValue(ref players);
        serializer.SerializeValue(ref player1Name);
        serializer.SerializeValue(ref player2Name);
        serializer.SerializeValue(ref player3Name);
        serializer.SerializeValue(ref player4Name);
        serializer.SerializeValue(ref isAI);
    }
}

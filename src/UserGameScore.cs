/*
 * Per-user rating record that can be stored through SQLite4Unity3d and sent over Netcode. Setting
 * Score recomputes Level, Total and WinRate, and LevelToString formats a level for display. A
 * struct with fixed-size strings carries the same fields and converts back to the class. Each game
 * type has its own subclass.
 */
using System;
using System.Linq;
using Leguar.TotalJSON;
using SQLite4Unity3d;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

[System.Serializable]
public class UserGameScore : INetworkSerializable
{
    public string userName;
    public string name;
    public int level;
    public int score;
    public float winRate;
    public int win;
    public int lose;
    public int draw;
    public int total;
    public int singlePlayerModeMinutes;

    /// <summary>
    /// The properties wrap the public fields, so writes through either reach the same storage. Only
    /// Score's setter has a side effect.
    /// </summary>
    [PrimaryKey]
    public string UserName { get => userName; set => userName = value; }

    public string Name { get => name; set => name = value; }
    public int Level {get => level; set => level = value; }
    /// <summary>
    /// Every assignment to Score reruns CalculateLevel, so a Level written directly is replaced the
    /// next time Score is set.
    /// </summary>
    [Indexed]
    public int Score {get => score; set {
        score = value;
        CalculateLevel();
    }}
    public float WinRate { get => winRate; set => winRate = value; }
    public int Win { get => win; set => win = value; }
    public int Lose { get => lose; set => lose = value; }
    public int Draw { get => draw; set => draw = value; }
    public int Total { get => total; set => total = value; }
    public int SinglePlayerModeMinutes { get => singlePlayerModeMinutes; set => singlePlayerModeMinutes = value; }

    public void Copy(UserGameScore other)
    {
        Name = other.Name;
        UserName = other.UserName;
        Level = other.Level;
        // Level was set just above, but this setter recomputes it from the copied score. Total and
        // WinRate are recomputed here from the old Win, Lose and Draw, then overwritten below with
        // other's values.
        Score = other.Score;
        WinRate = other.WinRate;
        Win = other.Win;
        Lose = other.Lose;
        Draw = other.Draw;
        Total = other.Total;
        SinglePlayerModeMinutes = other.SinglePlayerModeMinutes;
    }

    public void CalculateLevel(){
        // Scores up to 275 give levels 0–11 at 25 points a level; a negative score such as -30
        // gives -1 and is raised to 0.
        if(score <= 275)
        {
            level = score / 25;
            level = Mathf.Max(level, 0);
        }
        else if(score <= 725)
        {
            // Adds one level per 50 points above 275, so 475 gives 11 + 4 = 15 and 725 gives 20.
            level = 11 + (score - 275) / 50;
        }
        else if(score <= 1125)
        {
            // 275 + 450 = 725, so this adds one level per 100 points above 725; 1125 gives 24.
            level = 20 + (score - 275 - 450) / 100;
        }
        else if(score < 2125)
        {
            // Adds one level per 200 points above 1125, so 2124 gives 24 + 4 = 28, the same as the
            // cap below.
            level = 24 + (score - 275 - 450 - 400) / 200;
        }
        else
        {
            level = 28;
        }

        // Also refreshes Total and WinRate from Win, Lose and Draw. With no games WinRate is 0,
        // and 3 wins in 4 games give 0.75.
        Total = Win + Lose + Draw;
        WinRate = Total > 0 ? (float)Win / Total : 0;
    }

    public static string LevelToString(int level)
    {
        // Levels 0–19 count down from 20级 to 1级, and higher levels count up in 段, so 20 gives 1段
        // and 28 gives 9段.
        if(level <= 19)
        {
            return $"{20 - level}级";
        }
        else
        {
            return $"{level - 19}段";
        }
    }
    
    /// <summary>
    /// Reader and writer visit the fields in this order, so both sides must keep it. The struct
    /// below uses the same order.
    /// </summary>
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref userName);
        serializer.SerializeValue(ref name);
        serializer.SerializeValue(ref level);
        serializer.SerializeValue(ref score);
        serializer.SerializeValue(ref winRate);
        serializer.SerializeValue(ref win);
        serializer.SerializeValue(ref lose);
        serializer.SerializeValue(ref draw);
        serializer.SerializeValue(ref total);
        serializer.SerializeValue(ref singlePlayerModeMinutes);
    }
}

#region 游戏专属Rank数据
/// <summary>
/// Each of these subclasses adds no members, so it differs from the base only by its type.
/// </summary>
public class UserGameScore_Go_12 : UserGameScore{}
public class UserGameScore_Go_3D : UserGameScore{}
public class UserGameScore_Loop_ChineseChess : UserGameScore{}
public class UserGameScore_Vertical_4P_ChineseChess : UserGameScore{}
public class UserGameScore_DoubleLayer_ChineseChess : UserGameScore{}
public class UserGameScore_Wuziqi_3D : UserGameScore{}
public class UserGameScore_BlackWhite_3D : UserGameScore{}
public class UserGameScore_Vertical_4P_InternationalChess : UserGameScore{}
public class UserGameScore_Loop_Go : UserGameScore{}
public class UserGameScore_Loop_ChineseChess_MaChe_Ex : UserGameScore{}
public class UserGameScore_Loop_Go_Hole : UserGameScore{}
public class UserGameScore_Loop_InternationalChess : UserGameScore{}
#endregion

/// <summary>
/// Value-type copy of UserGameScore, with fixed-capacity strings in place of the string fields.
/// </summary>
public struct UserGameScoreStruct : INetworkSerializable
{
    public FixedString128Bytes userName;
    public FixedString128Bytes name;
    public int level;
    public int score;
    public float winRate;
    public int win;
    public int lose;
    public int draw;
    public int total;
    public int singlePlayerModeMinutes;

    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref userName);
        serializer.SerializeValue(ref name);
        serializer.SerializeValue(ref level);
        serializer.SerializeValue(ref score);
        serializer.SerializeValue(ref winRate);
        serializer.SerializeValue(ref win);
        serializer.SerializeValue(ref lose);
        serializer.SerializeValue(ref draw);
        serializer.SerializeValue(ref total);
        serializer.SerializeValue(ref singlePlayerModeMinutes);
    }

    public void Set(UserGameScore u)
    {
        // A null source leaves the struct unchanged.
        if(u == null)return;
        
        userName = u.userName;
        name = u.name;
        level = u.level;
        score = u.score;
        winRate = u.winRate;
        win = u.win;
        lose = u.lose;
        draw = u.draw;
        total = u.total;
        singlePlayerModeMinutes = u.singlePlayerModeMinutes;
    }

    public UserGameScore ConvertToClass()
    {
        // Fields are assigned directly, so no setter runs and level is kept as sent rather than
        // recomputed.
        return new UserGameScore(){
            userName = this.userName.ToString(),
            name = this.name.ToString(),
            level = this.level,
            score = this.score,
            winRate = this.winRate,
            win = this.win,
            lose = this.lose,
            draw = this.draw,
            total = this.total,
            singlePlayerModeMinutes = this.singlePlayerModeMinutes
        };
    }
}

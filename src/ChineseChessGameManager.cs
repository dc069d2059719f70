/*
 * Chinese chess game manager whose general-meeting checks are virtual hooks that here always
 * report no meeting.
 */
using System.Collections.Generic;

//中国象棋的游戏管理类
public class ChineseChessGameManager : GameManagerBase
{
    protected virtual bool CheckWangMeet(out List<ChessGridBase> meetWang)
    {
        meetWang = null;
        return false;
    }
    protected virtual bool CheckWangFacing() { return false; }
}

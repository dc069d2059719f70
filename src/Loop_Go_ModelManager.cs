/*
 * Builds an endless-looking Go board by tiling totalPartSize by totalPartSize copies of one board
 * prefab, moving the whole tiling by a direction, and jumping parts that drift too far to the
 * opposite side. Every part holds the same grid, so a state change is written to the same
 * coordinate on each part, and the changed point on each part is passed to LastStepMark. Changes
 * go out to room players through ChessMessageManager, and incoming messages of the same names are
 * dispatched in ProcessMessage to the same RPC methods. GetGridPos and the neighbour queries read
 * from the parts built in InitModel, and Update does nothing until InitModel has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Loop_Go_ModelManager : ModelManagerBase
{
    public float speed = 3f;
    /// <summary>
    /// Parts per side of the tiling, so 3 builds 9 parts.
    /// </summary>
    protected int totalPartSize = 3;
    public UnityEngine.GameObject[] partPrefabs;
    /// <summary>
    /// GetPrefab replaces this with 9 by 9 for mini rooms.
    /// </summary>
    public Vector2Int baseSize = new Vector2Int(19, 19); // 一块拼图的边长（格子数量）
    public float boardScale = 1f;
    public List<Loop_Go_BoardPart> boardParts;
    /// <summary>
    /// 小车方向
    /// </summary>
    protected Vector2 dir;


    public override void InitModel()
    {
        base.InitModel();


        // Must come before innerLimit and the placement loop, because for mini rooms GetPrefab
        // rewrites baseSize and boardScale that both of them read.
        var boardPrefab = GetPrefab();
        boardParts = new List<Loop_Go_BoardPart>();
        // Offset that centres the tiling on the world origin: with 3 parts, 19 points and scale 1
        // it is (1.5 - 0.5) * 19 = 19, so the manager sits at (-19, 0, -19) and part (1, 1), at
        // local (19, 0, 19), lands on the origin. Both axes use baseSize.x.
        float innerLimit = (totalPartSize / 2.0f - 0.5f) * baseSize.x * boardScale;
        transform.position = new Vector3(-innerLimit, 0, -innerLimit);
        for (int i = 0; i < totalPartSize; i++)
        {
            for (int j = 0; j < totalPartSize; j++)
            {
                var coord = new Vector2Int(i, j);
                var board = GameObject.Instantiate(boardPrefab, transform);
                board.transform.localPosition = boardScale * new Vector3(coord.x * baseSize.x, 0, coord.y * baseSize.y);
                board.transform.name = coord.ToString();
                // Each part records its tiling coordinate, its transform, its child named "Origin"
                // and baseSize.x.
                boardParts.Add(new Loop_Go_BoardPart(coord, board.transform, board.transform.Find("Origin"), baseSize.x));
            }
        }
    }


    /// <summary>
    /// For mini rooms this also sets baseSize to 9 by 9 and boardScale to 2.1 and returns
    /// partPrefabs[1], so the array needs two entries then; otherwise it returns partPrefabs[0] and
    /// leaves both fields alone.
    /// </summary>
    protected virtual GameObject GetPrefab()
    {
        bool isMini = ChessRoomManager.Instance.myRoom.roomUnique.isMini;

        if (isMini)
        {
            baseSize = new Vector2Int(9, 9);
            boardScale = 2.1f;
        }
        if (isMini)
        {
            return partPrefabs[1];
        }
        return partPrefabs[0];
    }

    protected override void ProcessMessage(string message, NetworkParas paras)
    {
        base.ProcessMessage(message, paras);
       if(message == "SetGridStateRPC")
        {
            // Keys "0", "1" and "2" match the order of the object arrays that SetGridStateByPoint
            // and SetManyGridState send.
            SetGridStateRPC(paras.data.GetInt("0"), paras.data.GetInt("1"), paras.data.GetInt("2"));
        }else if(message == "SetManyGridStateRPC")
        {
            SetManyGridStateRPC(paras.data.GetJArray("0").AsIntArray(), paras.data.GetJArray("1").AsIntArray(), paras.data.GetJArray("2").AsIntArray());
        }
    }


    /// <summary>
    /// coords and states are parallel; they are flattened into three int arrays for the message.
    /// toAll only controls whether the change is also applied here first; the message is sent
    /// either way.
    /// </summary>
    public void SetManyGridState(Vector2Int[] coords, GridBWState[] states, bool toAll)
    {

        int[] coordsx = coords.Select(v => v.x).ToArray();
        int[] coordsy = coords.Select(v => v.y).ToArray();
        int[] coordsState = states.Select(v => (int)v).ToArray();
        if(toAll)SetManyGridStateRPC(coordsx, coordsy, coordsState);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("SetManyGridStateRPC", new object[] { coordsx, coordsy, coordsState });
    }

    /// <summary>
    /// Applies states with no bound check, no message and no last-step mark; states[i] goes to
    /// grids[i]'s coordinate on every part, so states must be at least as long as grids.
    /// </summary>
    public void SetManyGridStateLocal(List<ChessGridBase> grids, List<GridBWState> states)
    {
        for(int i = 0; i < grids.Count; i++)
        {
            foreach (var item in boardParts)
            {
                item[grids[i].coord].State = states[i];
            }
        }
    }

    public void SetGridStateByPoint(Vector2Int coord, GridBWState s, bool toAll = true)
    {
        if(toAll)SetGridStateRPC(coord.x, coord.y, (int)s);
        ChessMessageManager.Instance.SendMessageToRoomPlayer("SetGridStateRPC", new object[] { coord.x, coord.y, (int)s });
    }

    void SetGridStateRPC(int x, int y, int s)
    {
        // Ignored before InitModel has built the parts, or when the point lies outside one part's
        // grid.
        if (boardParts == null || !IsInBoard(x, y)) return;
        foreach (var item in boardParts)
        {
            item[new Vector2Int(x, y)].State = ((GridBWState)s);
        }

        // One grid per part, paired with that part's transform, so LastStepMark gets one entry for
        // each copy of the point.
        List<ChessGridBase> grids = new List<ChessGridBase>();
        List<Transform> trans = new List<Transform>();
        foreach (var item in boardParts)
        {
            grids.Add(item[new Vector2Int(x, y)]);
            trans.Add(item.chessboardTrans);
        }

        LastStepMark(grids, trans);
    }

    void SetManyGridStateRPC(int[] xs, int[] ys, int[] states)
    {
        if (boardParts == null || xs == null || ys == null || states == null) return;
        // Empty batches and batches whose three arrays differ in length are dropped whole.
        if (xs.Length == 0 || xs.Length != ys.Length || xs.Length != states.Length) return;
        for (int i = 0; i < xs.Length; i++)
        {
            // One out-of-range point drops the whole batch, so nothing is partly applied.
            if (!IsInBoard(xs[i], ys[i])) return;
        }

        foreach (var item in boardParts)
        {
            for(int i = 0; i < xs.Length; i++)
            {
                item[new Vector2Int(xs[i], ys[i])].State = ((GridBWState)states[i]);
            }
           
        }

        List<ChessGridBase> grids = new List<ChessGridBase>();
        List<Transform> trans = new List<Transform>();
        foreach (var item in boardParts)
        {
            // Only the first point of the batch is marked as the last step.
            grids.Add(item[new Vector2Int(xs[0], ys[0])]);
            trans.Add(item.chessboardTrans);
        }

        LastStepMark(grids, trans);
    }

    /// <summary>
    /// Checks against one part's size, 0 to 18 on a normal board or 0 to 8 on a mini board, not
    /// against the whole tiling.
    /// </summary>
    private bool IsInBoard(int x, int y)
    {
        return x >= 0 && x < baseSize.x && y >= 0 && y < baseSize.y;
    }

    /// <summary>
    /// Two passes: first the part whose transform is nearest to pos, then the grid in that part
    /// whose WorldPos is nearest. It needs the parts from InitModel, and it returns null if that
    /// part has no grids.
    /// </summary>
    public ChessGridBase GetGridPos(Vector3 pos)
    {
        float minDist = Single.MaxValue;
        Loop_Go_BoardPart target = null;
        foreach (var item in boardParts)
        {
            var dist = Vector3.Distance(pos, item.chessboardTrans.position);
            if(dist < minDist)
            {
                minDist = dist;
                target = item;
            }
        }
        minDist = Single.MaxValue;
        ChessGridBase g = null;
        foreach (var item in target.Grids)
        {
            var dist = Vector3.Distance(pos, item.WorldPos);
            if(dist < minDist)
            {
                minDist = dist;
                g = item;
            }
        }
        return g;
    }

    public void SetMovement(Vector2 dir)
    {
        this.dir = dir;
    }

    private void Update()
    {
        if(boardParts == null) return;
        // The tiling moves opposite to dir, at speed units per second.
        transform.position += new Vector3(-dir.x, 0, -dir.y) * Time.deltaTime * speed;
        float buff = 3.0f;
        // Half the span of the tiling, so a part that jumps lands inside the limits. Example: 3
        // parts, 19 points, scale 1 gives 1.5 * 19 + 3 = 31.5. A mini board gives 1.5 * 2.1 * 9 +
        // 3 = 31.35.
        float innerX = totalPartSize / 2.0f * boardScale * baseSize.x + buff;
        float innerY = totalPartSize / 2.0f * boardScale * baseSize.y + buff;

        // A part past a limit jumps by the full tiling width, totalPartSize * baseSize *
        // boardScale (57 for 3, 19 and scale 1), so with a limit of 31.5 a part at x = -32 moves
        // to 25. boardCoord shifts by totalPartSize so it keeps the part's current tile, and the
        // name is refreshed every frame.
        foreach (var item in boardParts)
        {
            if(item.chessboardTrans.position.x < -innerX)
            {
                item.chessboardTrans.position += Vector3.right * totalPartSize * baseSize.x * boardScale;
                item.boardCoord.x += totalPartSize;
            }
            if (item.chessboardTrans.position.x > innerX)
            {
                item.chessboardTrans.position -= Vector3.right * totalPartSize * baseSize.x * boardScale;
                item.boardCoord.x -= totalPartSize;
            }
            if (item.chessboardTrans.position.z < -innerY)
            {
                item.chessboardTrans.position += Vector3.forward * totalPartSize * baseSize.y * boardScale;
                item.boardCoord.y += totalPartSize;
            }
            if (item.chessboardTrans.position.z > innerY)
            {
                item.chessboardTrans.position -= Vector3.forward * totalPartSize * baseSize.y * boardScale;
                item.boardCoord.y -= totalPartSize;
            }
            item.chessboardTrans.name = item.boardCoord.ToString();
        }
    }


    /// <summary>
    /// Returns up to four orthogonal neighbours from g's own part. Coordinates wrap across the
    /// edges, so on a 19 by 19 board the left neighbour of (0, 5) is (18, 5). Only an offset of one
    /// is wrapped, which is all this loop produces.
    /// </summary>
    public List<ChessGridBase> GetNeighbors(ChessGridBase g)
    {
        List<ChessGridBase> list = new List<ChessGridBase>();
        for ( int i = -1; i < 2; i ++)
        {
            for(int j = -1; j < 2; j ++)
            {
                if(i == 0 && j == 0) continue;
                if(i * j == 0)// 排除角落对角线情况
                {
                    var offset = new Vector2Int(i, j);
                    var curPos = g.coord + offset;
                    if (curPos.x < 0)
                    {
                        curPos.x += baseSize.x;
                    }
                    if (curPos.x >= baseSize.x)
                    {
                        curPos.x -= baseSize.x;
                    }
                    if (curPos.y < 0)
                    {
                        curPos.y += baseSize.y;
                    }
                    if (curPos.y >= baseSize.y)
                    {
                        curPos.y -= baseSize.y;
                    }
                    if (g.ParentBoard.IsValid(curPos))
                    {
                        list.Add(g.ParentBoard[curPos]);
                    }
                }
            }
        }
        return list;
    }
    /// <summary>
    /// Same wrapping as GetNeighbors, but only the four diagonal offsets are kept, so on a 19 by 19
    /// board (0, 0) yields (18, 18) among others.
    /// </summary>
    public List<ChessGridBase> GetBiasNeighbours(ChessGridBase g)
    {
        List<ChessGridBase> list = new List<ChessGridBase>();
        for (int i = -1; i < 2; i++)
        {
            for (int j = -1; j < 2; j++)
            {
                if (i == 0 && j == 0) continue;
                if (i * j != 0)
                {
                    var offset = new Vector2Int(i, j);
                    var curPos = g.coord + offset;
                    if (curPos.x < 0)
                    {
                        curPos.x += baseSize.x;
                    }
                    if (curPos.x >= baseSize.x)
                    {
                        curPos.x -= baseSize.x;
                    }
                    if (curPos.y < 0)
                    {
                        curPos.y += baseSize.y;
                    }
                    if (curPos.y >= baseSize.y)
                    {
                        curPos.y -= baseSize.y;
                    }
                    if (g.ParentBoard.IsValid(curPos))
                    {
                        list.Add(g.ParentBoard[curPos]);
                    }
                }
            }
        }
        return list;
    }
}

/*
 * Base grid board: maps integer coordinates to world positions through the board transform or an
 * optional origin, finds grid cells by coordinate, and checks bounds. Subclasses can override the
 * size, cell size, grid list and checks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Unity.Collections.AllocatorManager;

public class Chessboard2DBase
{
    virtual public Vector2Int Size { get; protected set; }
    virtual public Vector2 GridWorldSize { get { return Vector2Int.one; } }
    virtual public List<ChessGridBase> Grids { get; } = new List<ChessGridBase>();
    public Transform chessboardTrans;
    public Transform origin;

    public Chessboard2DBase()
    {

    }
    public Chessboard2DBase(Transform boardTrans,Transform origin = null)
    {
        chessboardTrans = boardTrans;
        this.origin = origin;
    }

    /// <summary>
    /// Coordinate (x, y) becomes local point (x·width, 0, y·height) before the transform; e.g. (2,
    /// 3) with the default 1×1 cells gives (2, 0, 3).
    /// </summary>
    public Vector3 WorldPos(Vector2Int coord)
    {
        if (origin == null)
        {
            return chessboardTrans.TransformPoint(new Vector3(coord.x * GridWorldSize.x, 0, coord.y * GridWorldSize.y));
        }
        else
        {
            return origin.TransformPoint(new Vector3(coord.x * GridWorldSize.x, 0, coord.y * GridWorldSize.y));
        }
    }

    /// <summary>
    /// Linear search over Grids; yields null when no cell has that coordinate.
    /// </summary>
    virtual public ChessGridBase this[Vector2Int coord]
    {
        get
        {
            return Grids.Where(v => v.coord == coord).FirstOrDefault();
        }
    }
    virtual public bool InRange(Vector2Int source, Vector2Int min, Vector2Int max)
    {
        return source.x >= min.x && source.x <= max.x && source.y >= min.y && source.y <= max.y;
    }
    /// <summary>
    /// Upper bounds are exclusive here, while InRange treats max as inclusive.
    /// </summary>
    virtual public bool IsValid(Vector2Int source)
    {
        return source.x >= 0 && source.x < Size.x && source.y >= 0 && source.y < Size.y;
    }
}

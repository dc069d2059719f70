/*
 * Board cell located by a 3D integer coordinate; its base 2D coordinate stays zero.
 */
using System;
using UnityEngine;


[Serializable]
public class ChessGrid3D : ChessGridBase
{
    public ChessGrid3D(Vector3 localPos, Vector3Int coord, PieceBase p)
        :base(localPos, new Vector2Int(), p, null)
    {
        this.coord = coord;
    }
    public Vector3Int coord;
}

/*
 * Defines grids for the vertical four-player boards: each reports a forward direction, loads
 * pieces from its own prefab path, and hands offset lookups across boards to its parent board.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

public class Vertical_4P_InternationalChessGrid : InternationalChessGrid
{
    public override bool HasForwardDir => true;

    protected override string PiecePath => "Vertical_4P_InternationalPiece";

    public Vertical_4P_InternationalChessGrid(InternationalChessboard parent, Vector2Int c, Pawn owner) : base(parent, c, owner)
    {
    }

    public List<Vertical_4P_InternationalChessGrid> GetOffsetGridsCrossBoard(Vector2Int offset)
    {
        return (ParentBoard as Vertical_4P_InternationalChessBoard).GetOffsetGrids(coord, offset);
    }
}

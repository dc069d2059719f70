/*
 * Grid subclass whose only change is returning "Loop_InternationalChessPiece" as PiecePath.
 */
using UnityEngine;

public class Loop_InternationalChessGrid : InternationalChessGrid
{
	protected override string PiecePath => "Loop_InternationalChessPiece";
	public Loop_InternationalChessGrid(InternationalChessboard parent, Vector2Int c, Pawn owner) : base(parent, c, owner)
	{ 
	}
}

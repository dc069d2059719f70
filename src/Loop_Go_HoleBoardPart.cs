/*
 * A board section that also treats every coordinate listed by the BoardHoles component on its
 * board transform as invalid, so no piece or cell is made there.
 */
using System;
using UnityEngine;

public class Loop_Go_HoleBoardPart: Loop_Go_BoardPart
{
    protected BoardHoles boardHoles;
    public Loop_Go_HoleBoardPart(Vector2Int boardCoord,Transform boardTrans,Transform origin,int size):base(boardCoord,boardTrans,origin,size)
    {
        if (boardHoles == null)
        {
            boardHoles = chessboardTrans.GetComponent<BoardHoles>();
        }
    }
    public override bool IsValid(Vector2Int source)
    {
        // IsValid is already called from the base constructor before this constructor body runs,
        // so the component is fetched here when still unset.
        if (boardHoles == null)
        {
            boardHoles = chessboardTrans.GetComponent<BoardHoles>();
        }
        return base.IsValid(source)&&!boardHoles.Contains(source);
    }
}

/*
 * Builds one square section of the board: for each coordinate that IsValid accepts, it places a
 * piece instance under the board transform and registers a grid cell holding that piece, its
 * coordinate and this section as parent.
 */
using UnityEngine;

public class Loop_Go_BoardPart : Chessboard2DBase
{
    public Vector2Int boardCoord;

    public Loop_Go_BoardPart()
    {
        
    }

    public Loop_Go_BoardPart(Vector2Int boardCoord,Transform boardTrans, Transform origin, int size) : base(boardTrans, origin)
    {
        this.boardCoord = boardCoord;
        BWPiece bwPiece = Resources.Load<BWPiece>("Loop_Go/Piece");
        Size = new Vector2Int(size,size);
        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                Vector2Int coord = new Vector2Int(i, j);
                // IsValid is virtual, so a subclass can leave out coordinates, and no piece or
                // cell is made for them.
                if (!IsValid(coord)) continue;
                Vector3 position = WorldPos(coord);
                var newGrid = Object.Instantiate(bwPiece, position, Quaternion.identity, boardTrans);
                Grids.Add(new ChessGridBase(origin.localPosition + new Vector3(i*GridWorldSize.x,0,j*GridWorldSize.y),coord,newGrid,this));
            }
        }
    }
}

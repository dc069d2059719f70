/*
 * Sets each 兵's direction from its starting row (-1 on rows 2 and 9, +1 otherwise) and allows
 * change only on an enemy-owned row 3 or 10.
 */
using UnityEngine;

public class Loop_InternationalChessPiece_Bing : InternationalChessPiece_Bing
{
    public override void OnGameStart()
    {
        lastY = ParentGrid.coord.y;
        if (ParentGrid.coord.y == 2 || ParentGrid.coord.y == 9)
        {
            forwardDir = -1;
        }
        else
        {
            forwardDir = 1;
        }
    }

    public override bool CanChange => ((ParentGrid as InternationalChessGrid).owner != owner) && (ParentGrid.coord.y == 3 || ParentGrid.coord.y == 10);
}

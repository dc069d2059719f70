/*
 * Builds every board from the LoopChineseChessMaCheExInitConfig layout instead of the base one;
 * all other behaviour of the looping manager is inherited.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoopChineseChessMaCheExModelManager : LoopChineseChessModelManager
{
    protected override Dictionary<Vector2Int, (string, ChinesePieceType)> GetConfigs()
    {
        return new LoopChineseChessMaCheExInitConfig().GetInitConfigs("黑方", "红方");
    }
}

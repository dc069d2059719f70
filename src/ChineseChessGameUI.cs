/*
 * Chinese chess UI type that adds nothing beyond what GameUIBase already provides.
 */
using UnityEngine;

public class ChineseChessGameUI : GameUIBase
{
}

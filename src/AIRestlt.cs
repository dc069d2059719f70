/*
 * Holds one AI move: from and to cells, wangcheSwitch and promotion choice.
 */
using UnityEngine;

public struct AIRestlt
{
    public Vector2Int from;
    public Vector2Int to;
    public bool wangcheSwitch;
    public bool promotion;
    public InternationalChessPieceType promotionType;
}

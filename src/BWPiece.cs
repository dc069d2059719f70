using UnityEngine;

/// <summary>
/// 黑白棋子
/// </summary>
public class BWPiece : PieceBase
{
    /// <summary>
    /// 设置状态
    /// </summary>
    /// <param name="state"></param>
    public override void SetState(GridBWState state)
    {
        // The base state update runs before the child objects are switched.
        base.SetState(state);

        //0:黑子 1:白子 2:叉
        transform.GetChild(0).gameObject.SetActive(state == GridBWState.Black);
        transform.GetChild(1).gameObject.SetActive(state == GridBWState.White);
    }

    /// <summary>
    /// 显示叉
    /// </summary>
    /// <param name="show"></param>
    public override void ShowCross(bool show, bool black)
    {
        // The cross is shown or hidden on its own and does not change which stone child is active.
        transform.GetChild(2).gameObject.SetActive(show);
        // The tint is set even when the cross is hidden.
        transform.GetChild(2).GetComponent<SpriteRenderer>().color = black ? Color.black : Color.white;
    }
}

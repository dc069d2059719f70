/*
 * Base component for a board piece. It holds the piece's grid, owning pawn and state, and has
 * empty virtual hooks for game start, movement and cross display that subclasses can override.
 */
using UnityEngine;

public class PieceBase : MonoBehaviour
{
    public GridBWState state;
    public Pawn owner;

    public virtual ChessGridBase ParentGrid { get; set; }

    public virtual void OnGameStart(){}

    public virtual void OnCreated(ChessGridBase g, Pawn owner)
    {
        this.ParentGrid = g;
        this.owner = owner;
    }

    public virtual void SetState(GridBWState state){
        this.state = state;
    }

    public virtual void OnMove(){}

    public virtual void ShowCross(bool show, bool black)
    {
        
    }
}

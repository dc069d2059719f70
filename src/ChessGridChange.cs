/// <summary>
/// Stores one grid's state change. The constructor records the grid's current state as oldState, so
/// it must be built before the grid changes. Do applies newState and UnDo restores oldState.
/// </summary>
public class ChessGridChange
{
    public GridBWState oldState, newState;
    public ChessGridBase target;

    public ChessGridChange(ChessGridBase g, GridBWState newState)
    {
        this.target = g;
        this.newState = newState;
        this.oldState = g.State;
    }

    public void Do()
    {
        target.State = newState;
    }

    public void UnDo()
    {
        target.State = oldState;
    }
}

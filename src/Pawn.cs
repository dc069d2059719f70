using UnityEngine;

[System.Serializable]
public class Pawn
{
    public int index = 0;
    public bool isDead;
    public bool takeOver;
    public ulong playerID;
    // 棋子名称
    public string pawnName;
    public float timeTotal;
    public float timeThisTurn;

    public Color pawnColor;

    public int playerIndexInRoom;

    public void Init(int index, ulong playerID, int playerIndexInRoom)
    {
        this.index = index;
        this.playerID = playerID;
        this.playerIndexInRoom = playerIndexInRoom;
    }

    /// <summary>
    /// Only pawnName counts, so pawns with the same name are equal whatever their index, owner or
    /// colour. A null or an object that is not a pawn is never equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is Pawn other && pawnName == other.pawnName;
    }

    public override int GetHashCode()
    {
        return System.HashCode.Combine(pawnName);
    }

    /// <summary>
    /// Two nulls are equal, and a null never equals a pawn.
    /// </summary>
    public static bool operator ==(Pawn left, Pawn right)
    {
        if (ReferenceEquals(left, right))
            return true;
    
        if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            return false;
    
        return left.pawnName == right.pawnName;
    }
    
    public static bool operator !=(Pawn left, Pawn right)
    {
        return !(left == right);
    }
}

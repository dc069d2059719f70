/*
 * Holds a list of pawn indices copied from the constructor's arguments, in the given order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PawnGroup
{
    public List<int> pawns;
    public PawnGroup(params int[] pawns)
    {
        this.pawns = pawns.ToList();
    }
}

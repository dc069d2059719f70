/*
 * Groups one step's main grid change with other changes, held in a list that starts empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class StepInfo
{
    public ChessGridChange current;
    public List<ChessGridChange> otherChanges;
    public StepInfo()
    {
        otherChanges = new List<ChessGridChange>();
    }
}

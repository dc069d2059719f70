/*
 * Groups one side's board cells into several sets. Contains is true if any set holds the grid, and
 * Count adds up the set sizes, so a grid held by two sets is counted twice.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class ChessArea
{
    public bool isBlack;
    public List<HashSet<ChessGridBase>> allAreas;
    public bool Contains(ChessGridBase g)
    {
        foreach (var area in allAreas)
        {
            if (area.Contains(g))
                return true;
        }
        return false;
    }
    public int Count()
    {
        int n = 0;
        foreach (var area in allAreas)
        {
            n += area.Count;
        }
        return n;
    }

    public ChessArea(bool black)
    {
        isBlack = black;
        allAreas = new List<HashSet<ChessGridBase>>();

    }
}

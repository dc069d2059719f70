/*
 * A function that maps one grid to its list of neighbouring grids.
 */
using System.Collections.Generic;

public delegate List<ChessGridBase> GetNeighbors(ChessGridBase g);

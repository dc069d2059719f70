/*
 * A test on a board coordinate that says whether to stop.
 */
using UnityEngine;

public delegate bool StopCondition(Vector2Int coord);

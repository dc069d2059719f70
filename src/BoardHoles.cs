/*
 * Tests whether an integer coordinate, converted to Vector2, appears exactly in the hole list.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoardHoles : MonoBehaviour
{
    public List<Vector2>
        Holes;

    public
        bool
        Contains(Vector2Int v)
    {
        return Holes.Contains(v);
    }

}

/*
 * Marks the last move on the board. Each call destroys all previous markers and places fresh
 * copies of the LastStepMark prefab from Resources, one per given grid cell. Each copy sits just
 * above its cell and faces along the cell's forward and up directions.
 */
using System.Collections.Generic;
using UnityEngine;
public class LastStepMark : MonoBehaviour
{
    private List<GameObject> lastStepMarks = new List<GameObject>();
    public float newScale = 0.6f;
    protected GameObject markPrefab;
    public Vector3 offset = Vector3.zero;
    public bool useVectorScale;
    public Vector3 scale;
    private void Awake()
    {
        markPrefab = Resources.Load<GameObject>("LastStepMark");
    }
    private void OnEnable()
    {
    }

    public void MoveMark(List<ChessGridBase> grids, List<Transform> parents = null)
    {
        foreach (var v in lastStepMarks)
        {
            Destroy(v.gameObject);
        }
        lastStepMarks.Clear();
        // A null list only clears the markers.
        if (grids == null) return;
        for (int i = 0; i < grids.Count; i++)
        {
            GameObject go = null;
            if (parents != null)
            {
                // parents needs at least as many entries as grids; mark i goes under parents[i].
                go = Instantiate(markPrefab, parents[i]);
            }
            else
            {
                go = Instantiate(markPrefab, transform);
            }
            // Lifting by 0.005 along the cell's up vector keeps the mark just above the surface.
            // offset is added afterwards in world space.
            go.transform.position = grids[i].WorldPos + grids[i].WorldUp * 0.005f + offset;
            if (grids[i].HasForwardDir)
            {
                go.transform.rotation = Quaternion.LookRotation(grids[i].WorldForward, grids[i].WorldUp);
            }
            else
            {
                go.transform.up = grids[i].WorldUp;
            }

            if (!useVectorScale)
            {
                go.transform.localScale = Vector3.one * newScale;
            }
            else
            {
                go.transform.localScale = scale;
            }
            lastStepMarks.Add(go);
        }
    }
}

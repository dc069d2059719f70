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

    public void MoveMark(List<ChessGridBase> g, List<Transform> pars = null)
    {
        foreach (var v in lastStepMarks)
        {
            Destroy(v.gameObject);
        }
        lastStepMarks.Clear();
        if (g == null) return;
        for (int i = 0; i < g.Count; i++)
        {
            GameObject go = null;
            if (pars != null)
            {
                go = Instantiate(markPrefab, pars[i]);
            }
            else
            {
                go = Instantiate(markPrefab, transform);
            }
            go.transform.position = g[i].WorldPos + g[i].WorldUp * 0.005f + offset;
            if (g[i].HasForwardDir)
            {
                go.transform.rotation = Quaternion.LookRotation(g[i].WorldForward, g[i].WorldUp);
            }
            else
            {
                go.transform.up = g[i].WorldUp;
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

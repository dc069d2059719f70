using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

public class ModelManagerBase : MonoBehaviour
{
    protected GameObject highLightPrefab;

    [HideInInspector]
    public List<ChessGridBase> currentMarks;

    public virtual void LastStepMark(List<ChessGridBase> marks, List<Transform> pars = null)
    {
        FindAnyObjectByType<LastStepMark>().MoveMark(marks, pars);

        currentMarks = marks;
    }

    public virtual void LastStepMarkSingle(ChessGridBase m, Transform par = null)
    {
        if (m == null)
        {
            FindAnyObjectByType<LastStepMark>().MoveMark(null, null);
        }
        else
        {
            if (par != null)
            {
                FindAnyObjectByType<LastStepMark>().MoveMark(new List<ChessGridBase>() { m }, new List<Transform>() { par });
            }
            else
            {
                FindAnyObjectByType<LastStepMark>().MoveMark(new List<ChessGridBase>() { m }, null);
            }
        }

        currentMarks = new List<ChessGridBase>() { m };
    }
    protected virtual void Awake()
    {
        highLightPrefab = Resources.Load<GameObject>("HighLight");
    }
    public virtual void InitModel()
    {
    }

    protected virtual void OnEnable()
    {
        ChessMessageManager.OnMessageReceived.AddListener(MessageGet);
    }
    protected virtual void OnDisable()
    {
        ChessMessageManager.OnMessageReceived.RemoveListener(MessageGet);
    }

    private void MessageGet(ChessGameType t, string m, NetworkParas p)
    {
        var gm = FindAnyObjectByType<GameManagerBase>();
        if (t != gm.gameType) return;
        if (GameManagerBase.offlineMode) return;
        ProcessMessage(m,p);
    }

    protected virtual void ProcessMessage(string message, NetworkParas para)
    {
    }
}

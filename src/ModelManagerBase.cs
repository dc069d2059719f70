/*
 * Base for per-game model managers. It moves the last-move markers through the scene's
 * LastStepMark component and records the marked cells in currentMarks. While enabled, it passes
 * network chess messages for the current game type to the overridable ProcessMessage, skipping
 * them in offline mode.
 */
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

    public virtual void LastStepMark(List<ChessGridBase> marks, List<Transform> parents = null)
    {
        // Needs a LastStepMark in the scene; FindAnyObjectByType searches for it on every call.
        FindAnyObjectByType<LastStepMark>().MoveMark(marks, parents);

        currentMarks = marks;
    }

    public virtual void LastStepMarkSingle(ChessGridBase mark, Transform parent = null)
    {
        // A null mark clears all markers, yet currentMarks then becomes a list holding one null
        // entry, not an empty list.
        if (mark == null)
        {
            FindAnyObjectByType<LastStepMark>().MoveMark(null, null);
        }
        else
        {
            if (parent != null)
            {
                FindAnyObjectByType<LastStepMark>().MoveMark(new List<ChessGridBase>() { mark }, new List<Transform>() { parent });
            }
            else
            {
                FindAnyObjectByType<LastStepMark>().MoveMark(new List<ChessGridBase>() { mark }, null);
            }
        }

        currentMarks = new List<ChessGridBase>() { mark };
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
        // Messages for other game types are ignored, so one shared message event can serve every
        // game.
        if (t != FindAnyObjectByType<GameManagerBase>().gameType) return;
        if (GameManagerBase.offlineMode) return;
        ProcessMessage(m,p);
    }

    protected virtual void ProcessMessage(string message, NetworkParas para)
    {
    }
}

/*
 * Keeps a replay history of board states. Each Record call appends one state per given grid, plus
 * the turn and a step mark. GetStepAt maps a 0–1 value back to a step and returns the grids, their
 * states, the mark and the turn at that step.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridStateRecord
{
    public GridBWState state;
    public string pawnName;
    public string prefabName;
    public string chessData;

    public GridStateRecord(){}
    public GridStateRecord(GridBWState s)
    {
        state = s;
    }

    public GridStateRecord(string pawnName, string prefabName = "", string chessData = "")
    {
        this.pawnName = pawnName;
        this.prefabName = prefabName;
        this.chessData = chessData;
    }
}

public class ProgressRecorder
{
    /// <summary>
    /// Each grid's list holds one entry per step in which it was recorded, so list index equals
    /// step number only while every grid is recorded at every step.
    /// </summary>
    public Dictionary<ChessGridBase, List<GridStateRecord>> gridsStatesDic;
    
    public List<int> pawnTurns;
    public List<string> stepRecordPos;

    public int totalSteps;

    /// <summary>
    /// grids[i] is paired with states[i], so states needs at least as many items as grids. The
    /// three collections are created on first use.
    /// </summary>
    public virtual void Record<T1, T2>(List<T1> grids, List<T2> states, int turn, string stepMark) where T1 : ChessGridBase where T2 : GridStateRecord
    {
        if(gridsStatesDic == null)
        {
            gridsStatesDic = new Dictionary<ChessGridBase, List<GridStateRecord>>();
        }
    
        if(pawnTurns == null)
        {
            pawnTurns = new List<int>();
        }

        if(stepRecordPos == null)
        {
            stepRecordPos = new List<string>();
        }

        for(int i = 0; i < grids.Count; i++)
        {
            if(!gridsStatesDic.ContainsKey(grids[i]))
            {
                gridsStatesDic.Add(grids[i], new List<GridStateRecord>());
            }

            gridsStatesDic[grids[i]].Add(states[i]);           
        }

        pawnTurns.Add(turn);
        stepRecordPos.Add(stepMark);
        
        totalSteps ++;
    }

    /// <summary>
    /// Clamps the value to 0..1 and scales it onto 0..totalSteps-1; with 5 steps, 0.6 gives
    /// RoundToInt(2.4) = 2.
    /// </summary>
    public int StepFloatToInt(float value)
    {
        value = Mathf.Clamp(value, 0f, 1f);
        return Mathf.RoundToInt(value * (totalSteps - 1));
    }

    public int GetStepAt<T1, T2>(float value, out List<T1> grids, out List<T2> states, out string stepMark)  where T1 : ChessGridBase where T2 : GridStateRecord
    {
        int step = StepFloatToInt(value);
        grids = new List<T1>();
        states = new List<T2>();

        // Reads index step from every grid's list, so every grid must have been recorded at each
        // step up to it. Results come back in dictionary order, with grids[i] matching states[i].
        foreach(var item in gridsStatesDic)
        {
            grids.Add(item.Key as T1);
            states.Add(item.Value[step] as T2);
        }
        stepMark = stepRecordPos[step];
        return pawnTurns[step];
    }
}

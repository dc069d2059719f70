/*
 * Runs the 3D board game on top of GameManagerBase. It wires GameUI3D's mode, layer and
 * transparency events to the camera, to layer visibility and to material alpha. It turns clicks
 * into grid picks through ModelMgr3D and keeps the black and white counters current. RecordStepRpc
 * and ReplayProgressUpdated store and restore whole-board snapshots for replay. OnEnable
 * subscribes to the UI events, and OnDisable unsubscribes and resets both materials to full
 * opacity.
 */
using AYellowpaper.SerializedCollections;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

public class GameManager3D : GameManagerBase
{
    public bool isRotationMode = true;
    /// <summary>
    /// Index of the highest visible layer. It starts at the top layer, so the whole stack is shown.
    /// </summary>
    int highlightLayer = -1;
    protected ModelMgr3D modelMgr3D;
    public Material material_plane;
    public Material material_line;
    CamMovement camMovement;
    protected int black;
    protected int white;

    protected override void Awake()
    {
        base.Awake();
        modelMgr3D = FindAnyObjectByType<ModelMgr3D>();
        camMovement = FindAnyObjectByType<CamMovement>();
        highlightLayer = modelMgr3D.dimensionY - 1;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        (GameUI as GameUI3D).OnSwitchMode += OnSwitchMode;
        (GameUI as GameUI3D).OnLayerButton += OnLayerChanged;
        (GameUI as GameUI3D).OnAlphaSlide += OnAlphaChanged;
    }

    protected override void GameStart()
    {
        // The grid array must exist before CalCulateNum walks it, so the model is built first.
        modelMgr3D.InitModel();
        base.GameStart();
        CalCulateNum();
    }

    void OnSwitchMode()
    {
        isRotationMode = !isRotationMode;
        (GameUI as GameUI3D).btn_switch.GetComponentInChildren<Text>().text = isRotationMode ? LanguageDic.Instance.GetCurrentLanguage("旋转\n缩放") : LanguageDic.Instance.GetCurrentLanguage("落子\n模式");
        // The camera only orbits in rotation mode; in placement mode, clicks go to the board
        // instead.
        camMovement.enabled = isRotationMode;
    }

    protected GridBWState GetMyState()
    {
        // A name containing the checked character means Black; every other name is treated as
        // White.
        if (allPawns[myPawnID].pawnName.Contains("黑"))
            return GridBWState.Black;
        else return GridBWState.White;
    }

    void OnLayerChanged(int dir)
    {
        highlightLayer += dir;

        // Wraps around at both ends: with 7 layers, going down from 0 gives 6 and going up from 6
        // gives 0.
        if (highlightLayer == -1)
            highlightLayer = modelMgr3D.dimensionY - 1;

        if (highlightLayer == modelMgr3D.dimensionY)
            highlightLayer = 0;

        modelMgr3D.SetLayerHighLight(highlightLayer);
    }

    void OnAlphaChanged(float v)
    {
        Color color = material_plane.color;
        // The slider value is inverted, so 0.3 gives alpha 0.7. The material assets themselves
        // change, which affects every renderer that shares them.
        color.a = 1 - v;
        material_plane.color = color;
        Color linecolor = material_line.color;
        linecolor.a = 1 - v;
        material_line.color = linecolor;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        (GameUI as GameUI3D).OnAlphaSlide -= OnAlphaChanged;
        (GameUI as GameUI3D).OnSwitchMode -= OnSwitchMode;
        (GameUI as GameUI3D).OnLayerButton -= OnLayerChanged;
        // Restores full opacity so the shared materials are not left faded after this manager is
        // disabled.
        Color color = material_plane.color;
        color.a = 1;
        material_plane.color = color;
        Color linecolor = material_line.color;
        linecolor.a = 1;
        material_line.color = linecolor;
    }

    protected override void DoMouseClick()
    {
        base.DoMouseClick();
        if (Input.GetMouseButtonDown(0) && !isRotationMode && !EventSystem.current.IsPointerOverGameObject(-1))//鼠标点击
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);//屏幕射线
            // Hidden layers have their colliders turned off by ChessBoardLayer.Set, so the ray can
            // only hit visible planes. The grid nearest the hit point is then chosen.
            if (Physics.Raycast(ray, out RaycastHit hit) && hit.transform.name.Contains("3DChessPlane"))
            {
                TryClick(modelMgr3D.GetGrid3DByHitPos(hit.point));
            }
        }
    }

    protected virtual void TryClick(ChessGrid3D g)
    {
        IsMyTurn();
    }

    protected override void ReplayStart()
    {
        base.ReplayStart();
        modelMgr3D.LastStepMark(null, null);
    }

    protected override void RecordStepRpc()
    {
        List<ChessGrid3D> grids = new List<ChessGrid3D>();
        List<GridStateRecord> gridState = new List<GridStateRecord>();
        // Nothing is recorded before GenPoints has built the grid array.
        if(modelMgr3D.chessGrid3Ds == null)
            return;
        foreach (ChessGrid3D grid in modelMgr3D.chessGrid3Ds)
        { 
            grids.Add(grid);
            gridState.Add(new GridStateRecord(grid.State));
        }
        string lastMark = "";
        if (modelMgr3D.currentMarks != null && modelMgr3D.currentMarks.Count > 0)
        {
            Vector3Int coord = (modelMgr3D.currentMarks[0] as ChessGrid3D).coord;
            // The first current mark is stored as text: coord (3,0,5) becomes "3|0|5". An empty
            // string means there is no mark.
            lastMark = $"{coord.x}|{coord.y}|{coord.z}";
        }
        progressRecorder.Record(grids, gridState, currentPawnID,lastMark);
    }

    protected override void ReplayProgressUpdated(float p)
    {
        base.ReplayProgressUpdated(p);

        // Restores every grid's state from the snapshot that progress p selects, and returns whose
        // turn it was.
        currentPawnID = progressRecorder.GetStepAt<ChessGrid3D, GridStateRecord>(p, out List<ChessGrid3D> gridsResult, out List<GridStateRecord> states, out string lastMark);
        modelMgr3D.SetManyGridStateLocal(gridsResult, states.Select(v => v.state).ToList());

        // During replay the viewer takes the side to move, so both labels show the same pawn.
        myPawnID = currentPawnID;
        GameUI.txt_myChess.text = allPawns[currentPawnID].pawnName;
        GameUI.txt_current.text = allPawns[currentPawnID].pawnName;

        if (lastMark != "")
        {
            // Parses the x|y|z text written by RecordStepRpc back into an array index for the
            // single mark.
            string[] markSplit = lastMark.Split('|');
            int x = int.Parse(markSplit[0]);
            int y = int.Parse(markSplit[1]);
            int z = int.Parse(markSplit[2]);
            modelMgr3D.LastStepMarkSingle(modelMgr3D.chessGrid3Ds[x, y, z]);
        }
        else
        {
            modelMgr3D.LastStepMark(null, null);
        }
        CalCulateNum();
    }

    protected override void ProcessMessage(string m, NetworkParas p)
    {
        base.ProcessMessage(m, p);
        if (m == nameof(CalCulateNum))
            CalCulateNum();
    }

    protected virtual void CalCulateNum()
    {
        black = 0; white = 0;
        // Only Black and White states are counted; any other state adds to neither.
        foreach (ChessGrid3D chessGrid3D in modelMgr3D.chessGrid3Ds)
        {
            {
                if (chessGrid3D.State == GridBWState.Black)
                    black++;
                if (chessGrid3D.State == GridBWState.White)
                    white++;
            }
        }
        (GameUI as GameUI3D).txt_blackCounter.text = black.ToString();
        (GameUI as GameUI3D).txt_whiteCounter.text = white.ToString();
    }
}

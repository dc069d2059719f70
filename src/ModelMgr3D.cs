/*
 * Builds and manages a layered 3D board of black and white stones. InitModel rebuilds layer planes
 * and lines, then grid points and pieces (which need the layers allocated first), then applies the
 * serialized starting states. State changes are applied locally and sent to room players as
 * messages, which ProcessMessage unpacks into the same RPC methods. Neighbour queries and click
 * lookups work on chessGrid3Ds indexed [x, y, z], with y as the layer. Each layer's Highlight
 * renderers and plane collider are collected so SetLayerHighLight can show or hide whole layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One starting stone, applied by InitModel after the grids are built.
/// </summary>
[Serializable]
public class InitState
{
    public Vector3Int coord;
    public GridBWState state;
}

/// <summary>
/// One horizontal board level: its plane and every Highlight collected for it by AddMat.
/// </summary>
[Serializable]
public class ChessBoardLayer
{
    public Transform boardTrans;
    public List<Highlight> allMat;
    /// <summary>
    /// Starts true, matching freshly created objects, so Set can skip calls that change nothing.
    /// </summary>
    bool show = true;
    public ChessBoardLayer(Transform board)
    {
        this.boardTrans = board;
        allMat = new List<Highlight>();
    }
    public void Set(bool show)
    {
        if (this.show == show)
            return;
        this.show = show;
        // With the plane's collider off, mouse raycasts cannot hit a hidden layer.
        this.boardTrans.GetComponent<Collider>().enabled = show;
        foreach (Highlight m in allMat)
            m.Set(show);
    }
}

public class ModelMgr3D : ModelManagerBase
{
    public InitState[] initStates;
    public float gridSize = 1;
    public int dimensionXZ = 7;
    public GameObject planePrefab;
    public GameObject gridPrefab;
    public GameObject bwPiecePrefab;
    public ChessBoardLayer[] layers;
    public GameObject linePrefab;
    public GameObject edgePrefab;
    public bool gridIsOnLineCross = true;
    public ChessGrid3D[,,] chessGrid3Ds;
    /// <summary>
    /// The layer count is read from the menu's game type on every access: 2 or 7 for 3D Go
    /// depending on the mini flag, 4 for the 3D black-white game, and 7 otherwise.
    /// </summary>
    public int dimensionY
    {
        get
        {
            return Menu.typeCache switch
            {
                ChessGameType.Go_3D => Menu.roomUnique.isMini ?
                2 : 7,
                ChessGameType.BlackWhite_3D => 4,
                _ => 7,
            };
        }
    }
    public override void InitModel()
    {
        base.InitModel();
        CreateMesh();
        GenPoints();
        CreateTexts();
        // Each coordinate must lie on the board, since Get returns null outside it.
        if (initStates != null)
        {
            foreach (var item in initStates)
            {
                Get(item.coord).State = item.state;
            }
        }
    }


    public void SetLayerHighLight(int layer)
    {
        for (int i = 0; i < layers.Length; i++)
        {
            // Layers 0 up to and including the given index are shown and higher ones hidden. With
            // layer 2, layers 0, 1 and 2 stay visible.
            layers[i].Set(i <= layer);
        }
    }

    protected override void ProcessMessage(string func, NetworkParas paras)
    {
        switch (func)
        {
            case "SetGridStateRPC":
                // Keys "0" to "4" are the positions in the object arrays sent by
                // SetGridStateByPoint and SetManyGridState.
                SetGridStateRPC(paras.data.GetInt("0"), paras.data.GetInt("1"), paras.data.GetInt("2"), paras.data.GetInt("3"));
                break;
            case "SetManyGridStateRPC":
                SetManyGridStateRPC(paras.data.GetJArray("0").AsIntArray(), paras.data.GetJArray("1").AsIntArray(), paras.data.GetJArray("2").AsIntArray(),
                    paras.data.GetJArray("3").AsIntArray(), paras.data.GetBool("4"));
                break;
        }
    }

    /// <summary>
    /// Returns up to six face neighbours, one step along a single axis. Off-board ones are left
    /// out, so a corner grid gets three.
    /// </summary>
    public List<ChessGridBase> GetDirectNeighbors(ChessGridBase source)
    {
        List<ChessGridBase> ret = new List<ChessGridBase>();

        Vector3Int sourcePoint = (source as ChessGrid3D).coord;
        Vector3Int up = sourcePoint;
        up.y += 1;
        if (Valid(up))
            ret.Add(Get(up));
        Vector3Int down = sourcePoint;
        down.y -= 1;
        if (Valid(down))
            ret.Add(Get(down));

        Vector3Int left = sourcePoint;
        left.x -= 1;
        if (Valid(left))
            ret.Add(Get(left));
        Vector3Int right = sourcePoint;
        right.x += 1;
        if (Valid(right))
            ret.Add(Get(right));

        Vector3Int forward = sourcePoint;
        forward.z += 1;
        if (Valid(forward))
            ret.Add(Get(forward));
        Vector3Int back = sourcePoint;
        back.z -= 1;
        if (Valid(back))
            ret.Add(Get(back));

        return ret;
    }

    public List<ChessGridBase> GetBiasNeighbours(ChessGridBase source)
    {
        List<ChessGridBase> ret = new List<ChessGridBase>();
        Vector3Int sourcePoint = (source as ChessGrid3D).coord;

        for (int x = -1; x < 2; x++)
            for (int y = -1; y < 2; y++)
                for (int z = -1; z < 2; z++)
                {
                    // slots counts the zero offsets. Self has three and face neighbours have two,
                    // so keeping zero or one gives the 12 edge and 8 corner diagonals, 20 at most.
                    int slots = 0;
                    if (x == 0)
                        slots++;
                    if (y == 0)
                        slots++;
                    if (z == 0)
                        slots++;
                    if (slots == 1 || slots == 0)
                    {
                        Vector3Int tryCoord = sourcePoint;
                        tryCoord.x += x;
                        tryCoord.y += y;
                        tryCoord.z += z;
                        if (Valid(tryCoord))
                        {
                            ret.Add(Get(tryCoord));
                        }
                    }
                }
        return ret;
    }

    /// <summary>
    /// Returns up to 26 surrounding grids, both face and diagonal, skipping the centre.
    /// </summary>
    public List<ChessGridBase> GetAllNeighbors(ChessGridBase source)
    {
        List<ChessGridBase> ret = new List<ChessGridBase>();
        Vector3Int sourcePoint = (source as ChessGrid3D).coord;

        for (int x = -1; x < 2; x++)
            for (int y = -1; y < 2; y++)
                for (int z = -1; z < 2; z++)
                {
                    if (x == 0 && y == 0 && z == 0)
                        continue;
                    Vector3Int tryCoord = sourcePoint;
                    tryCoord.x += x;
                    tryCoord.y += y;
                    tryCoord.z += z;
                    if (Valid(tryCoord))
                    {
                        ret.Add(Get(tryCoord));
                    }
                }

        return ret;
    }

    public ChessGrid3D Get(Vector3Int coord)
    {
        if (Valid(coord))
            return chessGrid3Ds[coord.x, coord.y, coord.z];
        else
            return null;
    }

    /// <summary>
    /// Bounds are x and z in [0, dimensionXZ) and y in [0, dimensionY).
    /// </summary>
    public bool Valid(Vector3Int coord)
    {
        return coord.x >= 0 && coord.x < dimensionXZ
            && coord.y >= 0 && coord.y < dimensionY
            && coord.z >= 0 && coord.z < dimensionXZ;
    }

    /// <summary>
    /// toAll only decides whether this client also applies the change; the message to other room
    /// players is sent either way.
    /// </summary>
    public void SetGridStateByPoint(Vector3Int coord, GridBWState s, bool toAll = true, ChessGameType type = ChessGameType.Go_12)
    {
        if (toAll)
        {
            SetGridStateRPC(coord.x, coord.y, coord.z, (int)s);
        }
        ChessMessageManager.Instance.SendMessageToRoomPlayer("SetGridStateRPC", new object[] { coord.x, coord.y, coord.z, (int)s });
    }

    void SetGridStateRPC(int x, int y, int z, int s)
    {
        ChessGrid3D g = Get(new Vector3Int(x, y, z));
        if (g == null)
            return;
        g.State = (GridBWState)s;
        // The changed grid becomes the sole last-step mark.
        LastStepMark(new List<ChessGridBase>() { g });
    }

    public void SetManyGridState(Vector3Int[] coords, GridBWState[] states, bool toAll = true, bool showLaststepMark = true)
    {
        // Coordinates are split into parallel int arrays so they can travel in the message.
        int[] x = coords.Select(v => v.x).ToArray();
        int[] y = coords.Select(v => v.y).ToArray();
        int[] z = coords.Select(v => v.z).ToArray();
        int[] s = states.Select(v => (int)v).ToArray();
        if (toAll)
        {
            SetManyGridStateRPC(x, y, z, s, showLaststepMark);
        }
        ChessMessageManager.Instance.SendMessageToRoomPlayer("SetManyGridStateRPC", new object[]{x, y, z, s, showLaststepMark});
    }

    /// <summary>
    /// Applies states with no message and no mark, as replay does. states must have at least as
    /// many entries as grids.
    /// </summary>
    public void SetManyGridStateLocal(List<ChessGrid3D> grids, List<GridBWState> states)
    {
        for (int i = 0; i < grids.Count; i++)
        {
            grids[i].State = states[i];
        }
    }

    void SetManyGridStateRPC(int[] xs, int[] ys, int[] zs, int[] states, bool showLaststepMark = true)
    {
        // Empty input does nothing, and arrays of unequal length are rejected whole rather than
        // partly applied.
        if (xs.Count() == 0)
            return;
        if (ys.Length != xs.Length || zs.Length != xs.Length || states.Length != xs.Length)
            return;
        if (showLaststepMark)
        {
            // Only the first coordinate is marked as the last step, even when many grids change.
            ChessGrid3D g = Get(new Vector3Int(xs[0], ys[0], zs[0]));
            if (g != null)
                LastStepMark(new List<ChessGridBase>() { g });
        }
        for (int i = 0; i < xs.Length; i++)
        {
            ChessGrid3D g = Get(new Vector3Int(xs[i], ys[i], zs[i]));
            // Off-board coordinates are skipped one by one.
            if (g == null)
                continue;
            g.State = (GridBWState)states[i];
        }
    }

    public ChessGrid3D GetGrid3DByHitPos(Vector3 pos)
    {
        // Linear scan for the grid whose WorldPos is closest to the hit; on a tie, the first in
        // array order wins.
        float dis = float.MaxValue;
        Vector3Int target = new Vector3Int();
        foreach (ChessGrid3D g in chessGrid3Ds)
        {
            float newDis = Vector3.Distance(g.WorldPos, pos);
            if (newDis < dis)
            {
                dis = newDis;
                target = g.coord;
            }
        }
        return chessGrid3Ds[target.x, target.y, target.z];
    }

    public static void CreateMesh()
    {
        // Static, so it acts on whichever ModelMgr3D FindAnyObjectByType returns.
        ModelMgr3D m = FindAnyObjectByType<ModelMgr3D>();
        Transform meshs = m.transform.Find("Mesh");
        while (meshs.childCount > 0)
            DestroyImmediate(meshs.GetChild(0).gameObject);
        m.layers = new ChessBoardLayer[m.dimensionY];
        // loop is the number of lines per direction. With dimensionXZ 7, points on crossings need
        // 7 lines; otherwise 8 lines frame 7 cells.
        int loop = m.gridIsOnLineCross ? m.dimensionXZ : m.dimensionXZ + 1;
        //遍历layer
        for (int i = 0; i < m.dimensionY; i++)
        {
            // With gridSize 1 and loop 7 the lines span 6 units, and the plane is scaled to 6.5 in
            // x and z, a quarter unit past each end.
            Vector3 scale = Vector3.one * (loop - 1) * m.gridSize;
            Vector3 plus = new Vector3(0.5f, 0, 0.5f);
            GameObject plane = Instantiate(m.planePrefab, meshs);
            //本层级的Layer对象
            ChessBoardLayer thisLayer = new ChessBoardLayer(plane.transform);
            m.layers[i] = thisLayer;
            AddMat(plane.transform, thisLayer);
            plane.transform.localScale = scale + plus;
            plane.transform.localPosition = new Vector3(0, i * m.gridSize, 0);
            for (int j = 0; j < loop; j++)
            {
                // Line j sits at (loop/2 - j - 0.5) * gridSize, which for loop 7 runs from 3 down
                // to -3, centred on the origin. These lines run along z, and the second set runs
                // along x.
                GameObject line = Instantiate(m.linePrefab, new Vector3((loop / 2f - j - 0.5f) * m.gridSize, i * m.gridSize, 0),
                    Quaternion.LookRotation(new Vector3(0, 0, 1), Vector3.up));
                line.transform.localScale = new Vector3(0.02f, 0.02f, m.gridSize * (loop - 1));
                // Lines are placed in world space first and then parented, keeping their world
                // position.
                line.transform.SetParent(plane.transform);
                AddMat(line.transform, thisLayer);
            }
            for (int j = 0; j < loop; j++)
            {
                GameObject line = Instantiate(m.linePrefab, new Vector3(0, i * m.gridSize, (loop / 2f - j - 0.5f) * m.gridSize),
                    Quaternion.LookRotation(new Vector3(1, 0, 0), Vector3.up));
                line.transform.localScale = new Vector3(0.02f, 0.02f, m.gridSize * (loop - 1));
                line.transform.SetParent(plane.transform);
                AddMat(line.transform, thisLayer);
            }
        }
    }
    public static void GenPoints()
    {
        ModelMgr3D m = FindAnyObjectByType<ModelMgr3D>();
        Transform grids = m.transform.Find("Grids");
        while (grids.childCount > 0)
            DestroyImmediate(grids.GetChild(0).gameObject);
        // Indexed [x, layer, z], matching Get and Valid.
        m.chessGrid3Ds = new ChessGrid3D[m.dimensionXZ, m.dimensionY, m.dimensionXZ];
        int loop = m.gridIsOnLineCross ? m.dimensionXZ : m.dimensionXZ + 1;
        for (int i = 0; i < m.dimensionXZ; i++)
            for (int j = 0; j < m.dimensionY; ++j)
                for (int k = 0; k < m.dimensionXZ; ++k)
                {
                    Vector3 spawnPos = new Vector3(i, j, k) * m.gridSize;
                    // Centres the points. With gridSize 1 and 7 points on crossings, the offset is
                    // 3, so x runs from -3 to 3 like the lines. Without crossings, loop is 8 and
                    // the offset 3.5, and the extra half step gives -3 to 3: the cell centres
                    // between lines at ±3.5.
                    spawnPos -= new Vector3((loop - 1) * m.gridSize / 2, 0, (loop - 1) * m.gridSize / 2);
                    if (m.gridIsOnLineCross)
                    {
                        // A border marker is spawned only when points sit on crossings.
                        GameObject border = Instantiate(m.gridPrefab, grids);//边格出生
                        border.transform.localPosition = spawnPos;
                        // Uses m.layers[j], so CreateMesh must have run first.
                        AddMat(border.transform, m.layers[j]);
                    }
                    else
                        spawnPos += new Vector3(m.gridSize / 2, 0, m.gridSize / 2);

                    GameObject grid = Instantiate(m.bwPiecePrefab, grids);
                    grid.transform.localScale = Vector3.one * m.gridSize;
                    grid.transform.localPosition = spawnPos;
                    m.chessGrid3Ds[i, j, k] = new ChessGrid3D(spawnPos, new Vector3Int(i, j, k), grid.GetComponent<BWPiece>());
                    // Every new piece starts in the Null state.
                    grid.GetComponent<BWPiece>().SetState(GridBWState.Null);
                    AddMat(grid.transform, m.layers[j]);
                }
    }
    public static void AddMat(Transform t, ChessBoardLayer l)
    {
        // Inactive Highlight components are included too, so the layer can toggle them later.
        l.allMat.AddRange(t.GetComponentsInChildren<Highlight>(true));
    }
    public static void CreateTexts()
    {

    }
}

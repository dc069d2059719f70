/*
 * Builds and runs a board of four-cornered faces, each cut into a segment-by-segment lattice of
 * points that hold black or white pieces. InitModel builds, in order, a flat mesh per face, its
 * number label, its grid lines and its piece points, then empties every point. GetNeighbors and
 * GetBiasNeighbours find orthogonal and diagonal neighbours, and use GetFaceWithEdge to cross into
 * the adjacent face when a point lies on a face edge. State changes are applied here and sent to
 * room players as named messages with positional integer arguments, which ProcessMessage unpacks
 * when they arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

public class Go_12_ModelMgr : ModelManagerBase
{
    /// <summary>
    /// Each face's verts are its four corner Transforms in winding order; a face's index in this
    /// array is the face number carried by RPC arguments and FaceChessGrid.
    /// </summary>
    public Face[]
               faces;

    /// <summary>
    /// Zero marks the value as not yet decided, so segment resolves it on first read.
    /// </summary>
    int segmentCache;

    /// <summary>
    /// Points per face edge: 3 in a mini room and 6 otherwise, giving 9 or 36 points per face. It
    /// is fixed on first read, so the room must be known before InitModel runs. Grid coordinates
    /// run from 0 to segment - 1.
    /// </summary>
    public int
               segment
    {
        get
        {
            if (segmentCache == 0)
            {
                if (ChessRoomManager.Instance.myRoom.roomUnique.isMini)
                {
                    segmentCache = 3;
                }
                else
                {
                    segmentCache = 6;
                }
            }

            return segmentCache;
        }
    }

    /// <summary>
    /// mat paints the face meshes from CreateMesh; lineMat is shared by every grid line from
    /// GenLines.
    /// </summary>
    public Material 
                   mat,
                   lineMat;

    public
        GameObject
        textPrefab;

    public
        GameObject
        chessPrefab;

    void
        Start()
    {

    }

    /// <summary>
    /// Order matters: CreateMesh sets each face's face object and localUp, which the later builders
    /// use for parenting and orientation, and ShowAllNull can only clear points that GenPoints has
    /// just created.
    /// </summary>
    public
        override void
        InitModel()
    {
        base.InitModel();
        CreateMesh();
        CreateTexts();
        GenLines();
        GenPoints();
        ShowAllNull();

    }

    /// <summary>
    /// Arguments arrive under the keys "0" to "3", in the same order that SetGridStateByPoint and
    /// SetManyGridState pack them; any other function name is ignored.
    /// </summary>
    protected override void
        ProcessMessage(string func, NetworkParas paras)
    {
        switch (func)
        {
            case "SetGridStateRPC":

                this.SetGridStateRPC(
                    paras.data.GetInt("0"),
                    paras.data.GetInt("1"),
                    paras.data.GetInt("2"),
                    paras.data.GetInt("3")
                );
                break;

            case "SetManyGridStateRPC":

                this.SetManyGridStateRPC(
                    paras.data.GetJArray("0").AsIntArray(),
                    paras.data.GetJArray("1").AsIntArray(),
                    paras.data.GetJArray("2").AsIntArray(),
                    paras.data.GetJArray("3").AsIntArray()
                );

                break;
        }
    }

    void
        Update()
    {

    }

    /// <summary>
    /// Accepts only a FaceChessGrid, because the as cast yields null for any other grid type and
    /// the call then throws; the list is only retyped.
    /// </summary>
    public
        List<ChessGridBase>
        GetNeighbors(ChessGridBase g)
    {
        return
            this.GetNeighbors((g as FaceChessGrid).parentFace, g.coord)
                .ConvertAll<ChessGridBase>(v => v);
    }

    /// <summary>
    /// Returns four neighbours in the order -x, +x, -y, +y. A step that stays inside the face is a
    /// dictionary lookup. A step off an edge finds the face that shares that edge and asks it for
    /// the point at the same position along the edge. The edges are x = 0 on verts 0-3, x = segment
    /// - 1 on 1-2, y = 0 on 0-1 and y = segment - 1 on 3-2, which matches the lattice from
    /// GenPoints.
    /// </summary>
    public
        List<FaceChessGrid>
        GetNeighbors(int face, Vector2Int coord)
    {

        List<FaceChessGrid> result = new List<FaceChessGrid>();
        Face parent = faces[face];
        if (coord.x > 0)
        {
            Vector2Int p = coord;
            p.x--;
            result.Add(
                parent.grids[p]
                );
        }
        else //x = 0
        {
            // vert and outer receive the indices, in the other face, of this edge's two corners,
            // which tells GetEdgeGrid which way the shared edge runs there.
            int vert, outer;

            Face grid =
            GetFaceWithEdge(
                parent,
                parent.verts[0],
                parent.verts[3],
                out vert,
                out outer);


            result.Add(grid.GetEdgeGrid(vert, outer, coord.y));
        }
        if (coord.x < segment - 1)
        {
            Vector2Int p = coord;
            p.x++;
            result.Add(
                parent.grids[p]
                );
        }
        else
        {
            int vert, outer;

            Face grid =
            GetFaceWithEdge(
                parent,
                parent.verts[1],
                parent.verts[2],
                out vert,
                out outer);


            result.Add(grid.GetEdgeGrid(vert, outer, coord.y));
        }
        if (coord.y > 0)
        {
            Vector2Int p = coord;
            p.y--;
            result.Add(
                parent.grids[p]
                );
        }
        else
        {
            int vert, outer;

            Face grid =
            GetFaceWithEdge(
                parent,
                parent.verts[0],
                parent.verts[1],
                out vert,
                out outer);


            result.Add(grid.GetEdgeGrid(vert, outer, coord.x));
        }
        if (coord.y < segment - 1)
        {
            Vector2Int p = coord;
            p.y++;
            result.Add(
                parent.grids[p]
                );
        }
        else
        {
            int vert, outer;

            Face grid =
            GetFaceWithEdge(
                parent,
                parent.verts[3],
                parent.verts[2],
                out vert,
                out outer);


            result.Add(grid.GetEdgeGrid(vert, outer, coord.x));
        }
        return result;
    }

    /// <summary>
    /// Returns up to four diagonals in the order (-1,-1), (+1,-1), (-1,+1), (+1,+1). A diagonal
    /// inside the face is a direct lookup. When one step leaves the face, the point is the
    /// neighbour across that edge, shifted one place along it. When both steps leave, the point is
    /// reached by two edge crossings, but only where exactly four faces meet; any other count adds
    /// nothing, so corner points can get three or fewer.
    /// </summary>
    public
        List<ChessGridBase>
        GetBiasNeighbours(int face, Vector2Int coord)
    {
        List<ChessGridBase> result = new List<ChessGridBase>();
        Face parent = faces[face];

        if (coord.x > 0 && coord.y > 0)
        {
            Vector2Int p = coord;
            p.x--;
            p.y--;
            result.Add(parent.grids[p]);
        }
        else if (coord.x == 0 && coord.y > 0)
        {
            int vert, outer;
            Face grid = GetFaceWithEdge(
                parent,
                parent.verts[0],
                parent.verts[3],
                out vert,
                out outer);
            // Stepping down in y along the x = 0 edge reads edge position y - 1, so coord (0,4)
            // reads position 3.
            result.Add(grid.GetEdgeGrid(vert, outer, coord.y - 1));
        }
        else if (coord.x > 0 && coord.y == 0)
        {
            int vert, outer;
            Face grid = GetFaceWithEdge(
                parent,
                parent.verts[0],
                parent.verts[1],
                out vert,
                out outer);
            result.Add(grid.GetEdgeGrid(vert, outer, coord.x - 1));
        }
        else if (coord.x == 0 && coord.y == 0)
        {
            // At the corner both steps leave the face, so the diagonal lies in the face on the far
            // side of this corner vertex.
            Transform commonPoint = parent.verts[0];
            var found =
            faces.Where(v => v.verts.Contains(commonPoint)).ToArray();

            if (found.Length == 4)
            {
                int vert, outer;
                Face grid0 =
                GetFaceWithEdge(
                    parent,
                    parent.verts[0],
                    parent.verts[3],
                    out vert,
                    out outer);

                // grid0 is the face across the x = 0 edge, and vert is the index of the shared
                // corner in grid0. The second hop crosses grid0's edge from that corner to vertex
                // o, which GetOppositeVertID gives for outer.
                int o =
                grid0.GetOppositeVertID(outer);


                Face grid;
                int vert1, outer1;

                grid =
                GetFaceWithEdge(
                    grid0,
                    grid0.verts[vert],
                    grid0.verts[o],
                    out vert1,
                    out outer1);


                result.Add(grid.GetEdgeGrid(vert1, outer1, 0));



            }
        }

        if (coord.x < segment - 1 && coord.y > 0)
        {
            Vector2Int p = coord;
            p.x++;
            p.y--;
            result.Add(parent.grids[p]);
        }
        else if (coord.x == segment - 1 && coord.y > 0)
        {
            int vert, outer;
            Face grid = GetFaceWithEdge(
                parent,
                parent.verts[1],
                parent.verts[2],
                out vert,
                out outer);
            result.Add(grid.GetEdgeGrid(vert, outer, coord.y - 1));
        }
        else if (coord.x < segment - 1 && coord.y == 0)
        {
            int vert, outer;
            Face grid = GetFaceWithEdge(
                parent,
                parent.verts[0],
                parent.verts[1],
                out vert,
                out outer);
            // Stepping +1 in x along the y = 0 edge reads edge position x + 1, so coord (2,0)
            // reads position 3.
            result.Add(grid.GetEdgeGrid(vert, outer, coord.x + 1));
        }
        else if (coord.x == segment - 1 && coord.y == 0)
        {
            Transform commonPoint = parent.verts[1];
            var found =
          faces.Where(v => v.verts.Contains(commonPoint)).ToArray();

            if (found.Length == 4)
            {
                int vert, outer;
                Face grid0 =
                GetFaceWithEdge(
                    parent,
                    parent.verts[1],
                    parent.verts[2],
                    out vert,
                    out outer);

                int o =
                grid0.GetOppositeVertID(outer);


                Face grid;
                int vert1, outer1;

                grid =
                GetFaceWithEdge(
                    grid0,
                    grid0.verts[vert],
                    grid0.verts[o],
                    out vert1,
                    out outer1);


                result.Add(grid.GetEdgeGrid(vert1, outer1, 0));



            }
        }

        if (coord.x > 0 && coord.y < segment - 1)
        {
            Vector2Int p = coord;
            p.x--;
            p.y++;
            result.Add(parent.grids[p]);
        }
        else if (coord.x == 0 && coord.y < segment - 1)
        {
            int vert, outer;
            Face grid = GetFaceWithEdge(
                parent,
                parent.verts[0],
                parent.verts[3],
                out vert,
                out outer);
            result.Add(grid.GetEdgeGrid(vert, outer, coord.y + 1));
        }
        else if (coord.x > 0 && coord.y == segment - 1)
        {
            int vert, outer;
            Face grid = GetFaceWithEdge(
                parent,
                parent.verts[3],
                parent.verts[2],
                out vert,
                out outer);
            result.Add(grid.GetEdgeGrid(vert, outer, coord.x - 1));
        }
        else if (coord.x == 0 && coord.y == segment - 1)
        {
            Transform commonPoint = parent.verts[3];
            var found =
            faces.Where(v => v.verts.Contains(commonPoint)).ToArray();

            if (found.Length == 4)
            {
                int vert, outer;
                Face grid0 =
                GetFaceWithEdge(
                    parent,
                    parent.verts[3],
                    parent.verts[0],
                    out vert,
                    out outer);

                int o =
                grid0.GetOppositeVertID(outer);


                Face grid;
                int vert1, outer1;

                grid =
                GetFaceWithEdge(
                    grid0,
                    grid0.verts[vert],
                    grid0.verts[o],
                    out vert1,
                    out outer1);


                result.Add(grid.GetEdgeGrid(vert1, outer1, 0));



            }
        }

        if (coord.x < segment - 1 && coord.y < segment - 1)
        {
            Vector2Int p = coord;
            p.x++;
            p.y++;
            result.Add(parent.grids[p]);
        }
        else if (coord.x == segment - 1 && coord.y < segment - 1)
        {
            int vert, outer;
            Face grid = GetFaceWithEdge(
                parent,
                parent.verts[1],
                parent.verts[2],
                out vert,
                out outer);
            result.Add(grid.GetEdgeGrid(vert, outer, coord.y + 1));
        }
        else if (coord.x < segment - 1 && coord.y == segment - 1)
        {
            int vert, outer;
            Face grid = GetFaceWithEdge(
                parent,
                parent.verts[3],
                parent.verts[2],
                out vert,
                out outer);
            result.Add(grid.GetEdgeGrid(vert, outer, coord.x + 1));
        }
        else if (coord.x == segment - 1 && coord.y == segment - 1)
        {
            Transform commonPoint = parent.verts[2];
            var found =
          faces.Where(v => v.verts.Contains(commonPoint)).ToArray();

            if (found.Length == 4)
            {
                int vert, outer;
                Face grid0 =
                GetFaceWithEdge(
                    parent,
                    parent.verts[2],
                    parent.verts[1],
                    out vert,
                    out outer);

                int o =
                grid0.GetOppositeVertID(outer);


                Face grid;
                int vert1, outer1;

                grid =
                GetFaceWithEdge(
                    grid0,
                    grid0.verts[vert],
                    grid0.verts[o],
                    out vert1,
                    out outer1);


                result.Add(grid.GetEdgeGrid(vert1, outer1, 0));



            }
        }

        return result;

    }

    public
        List<ChessGridBase>
        GetBiasNeighbours(ChessGridBase chessGrid)
    {
        return
            this.GetBiasNeighbours((chessGrid as FaceChessGrid).parentFace, chessGrid.coord);
    }

    /// <summary>
    /// Finds a face that shares the edge p1-p2 and reports the indices of p1 and p2 in it. The
    /// first pass skips excluded and looks for p1 directly followed by p2, wrapping from the last
    /// corner to the first. The second pass scans every face for p1 directly preceded by p2, which
    /// covers a neighbour that lists the edge in the opposite winding. Example: with p1 = A, p2 = B
    /// and a face with verts B, A, E, F, the first pass misses and the second matches at i = 1,
    /// giving 1 and 0.
    /// </summary>
    Face
        GetFaceWithEdge(
        Face excluded,
        Transform p1,
        Transform p2, out int vertp1, out int vertp2)
    {
        vertp1 = 0;
        vertp2 = 0;
        foreach (Face item in faces)
        {
            if (excluded != item)
            {
                for (int i = 0; i < item.verts.Length; i++)
                {
                    if (item.verts[i] == p1
                        &&
                        item.verts[(i + 1) % item.verts.Length] == p2)
                    {
                        vertp1 = i;
                        vertp2 = (i + 1) % item.verts.Length;
                        return item;
                    }
                }
            }
        }
        foreach (Face item in faces)
        {
            for (int i = item.verts.Length - 1; i >= 0; i--)
            {
                if (item.verts[i] == p1
                        &&
                        item.verts[(i - 1 + item.verts.Length) % item.verts.Length] == p2)
                {
                    vertp1 = i;
                    vertp2 = (i - 1 + item.verts.Length) % item.verts.Length;
                    return item;
                }
            }

        }
        // Neither winding matched, so both out values stay 0 and null is returned.
        Debug.Log("Not Found");
        return null;
    }


    /// <summary>
    /// With toAll true the point is also changed here first; the message to room players is sent
    /// either way, carrying face, x, y and the state as an int.
    /// </summary>
    public void SetGridStateByPoint(int face, Vector2Int coord, GridBWState s, bool toAll = true)
    {
        if (toAll) SetGridStateRPC(face, coord.x, coord.y, (int)s);
        ChessMessageManager.Instance.SendMessageToRoomPlayer(
            "SetGridStateRPC",
            new object[] {
            face, coord.x, coord.y, (int)s
            }
        );
    }


    /// <summary>
    /// Batch form of SetGridStateByPoint. faces, coords and states are parallel arrays and must
    /// have equal length, because the receiver reads them all at the same index.
    /// </summary>
    public void SetManyGridState(int[] faces, Vector2Int[] coords, GridBWState[] states, bool toAll = true)
    {
        // Vector2Int values are split into two int arrays, and states become ints, so that the
        // message holds only integer arrays that ProcessMessage can read back with AsIntArray.
        int[]
            xs = coords.Select(v => v.x).ToArray(),
            ys = coords.Select(v => v.y).ToArray();
        int[]
            intStates = states.Select(v => (int)v).ToArray();

        if (toAll) SetManyGridStateRPC(faces, xs, ys, intStates);
        ChessMessageManager.Instance.SendMessageToRoomPlayer(
            "SetManyGridStateRPC",
            new object[] {
                faces, xs, ys, intStates
            }
        );

    }

    /// <summary>
    /// Changes pieces on this client only: no message is sent and no last-step mark is set. states
    /// needs at least as many entries as grids.
    /// </summary>
    public void SetManyGridStateLocal(List<FaceChessGrid> grids, List<GridBWState> states)
    {
        for (int i = 0; i < grids.Count; i++)
        {
            grids[i].State = states[i];
        }
    }

    void SetManyGridStateRPC(int[] faces, int[] xs, int[] ys, int[] states)
    {
        for (int i = 0; i < faces.Length; i++)
        {
            // The faces parameter hides the field, so the field is reached as this.faces. A
            // coordinate outside 0 to segment - 1 is not a dictionary key and throws
            // KeyNotFoundException.
            this.faces[faces[i]].
                grids[new Vector2Int(xs[i], ys[i])].
                State = (GridBWState)states[i];
        }

        // Only the first point of the batch goes to LastStepMark, and an empty batch throws here
        // on faces[0].
        LastStepMark(new() { this.faces[faces[0]].grids[new(xs[0], ys[0])] });
    }

    void SetGridStateRPC(int face, int x, int y, int s)
    {
        faces[face]
            .grids[new(x, y)]
            .State = (GridBWState)s;
        LastStepMark(new() { faces[face].grids[new(x, y)] });
    }


    /// <summary>
    /// Returns the grid point nearest to hitPos by world distance, checking every point of every
    /// face, which is 36 checks per face with six segments. Because the comparison is strict, a tie
    /// keeps the first point found; the result is null only when no grids exist.
    /// </summary>
    public
        FaceChessGrid
        GetGridPos(Vector3 hitPos)
    {
        float dis = float.MaxValue;
        FaceChessGrid result = null;
        for (int i = 0; i < faces.Length; i++)
        {
            foreach (KeyValuePair<Vector2Int, FaceChessGrid> item in faces[i]
                .grids)
            {
                var nwdis = Vector3.Distance(item.Value.WorldPos, hitPos);
                if (nwdis < dis)
                {
                    dis = nwdis;
                    result = item.Value;

                }
            }


        }
        return result;
    }


    /// <summary>
    /// Static: the model comes from FindAnyObjectByType, so if the scene has several managers it
    /// may not be the one whose InitModel called this.
    /// </summary>
    public static
        void
        CreateMesh()
    {
        var model = FindAnyObjectByType<Go_12_ModelMgr>();

        foreach (Face face in FindAnyObjectByType<Go_12_ModelMgr>().faces)
        {
            var meshObj =
            new GameObject("face", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
            meshObj.transform.SetParent(model.transform);
            meshObj.tag = "Face";

            face.face = meshObj.transform;


            meshObj.transform.localPosition = Vector3.zero;

            Mesh mesh = new();

            // The four corners in winding order become the four mesh vertices, at the positions
            // the corner Transforms have at build time.
            List<Vector3>
            verts =
            new List<Vector3>()
            {
            face.verts[0].position,
            face.verts[1].position,
            face.verts[2].position,
            face.verts[3].position
            },

            normals =
            new()
            {
                Vector3.Cross(face.verts[0].position - face.verts[1].position, face.verts[2].position - face.verts[0].position)
            };

            // localUp is an unnormalised cross product, so its length grows with face size; it
            // orients pieces in GenPoints and offsets labels in CreateTexts.
            face.localUp = normals[0];

            normals.Add(normals[0]);
            normals.Add(normals[0]);
            normals.Add(normals[0]);

            // The two triangles split the quad along the diagonal from corner 0 to corner 2, and
            // all four vertices share one normal.
            List<int>
            tris = new()
            {
            0,1,2,0,2,3
            };

            mesh.SetVertices(verts);
            mesh.SetNormals(normals);
            mesh.SetTriangles(tris,
                0
                );
            meshObj.GetComponent<MeshFilter>().mesh = mesh;
            meshObj.GetComponent<MeshCollider>().sharedMesh = mesh;
            meshObj.GetComponent<MeshRenderer>().material =
                FindAnyObjectByType<Go_12_ModelMgr>().mat;
            meshObj.GetComponent<MeshRenderer>().shadowCastingMode =
                UnityEngine.Rendering.ShadowCastingMode.Off;

        }
    }

    /// <summary>
    /// Draws segment lines in each direction on every face at the fractions (i + 0.5) / segment,
    /// the same fractions GenPoints uses, so each line runs through a row of points. With segment 3
    /// the fractions are 1/6, 1/2 and 5/6.
    /// </summary>
    public static
        void
        GenLines()
    {
        // Builds a two-point LineRenderer of the given width and returns its transform so the
        // caller can parent it.
        Transform GenLine(Vector3 p1, Vector3 p2, Material mat, float width)
        {
            GameObject obj = new GameObject(
                $"line:{p1},{p2}",
                typeof(LineRenderer));
            LineRenderer lr = obj.GetComponent<LineRenderer>();
            lr.useWorldSpace = false;
            lr.SetPosition(0, p1);
            lr.SetPosition(1, p2);
            lr.material = mat;
            lr.startWidth = width;
            lr.endWidth = width;
            return obj.transform;
        }

        Go_12_ModelMgr model = FindAnyObjectByType<Go_12_ModelMgr>();
        foreach (var face in model.faces)
        {

            float gap = 1.0f / model.segment;
            for (int i = 0; i < model.segment; i++)
            {
                // a0-a1 joins matching points on edges 0-1 and 3-2, giving a line of constant x;
                // b0-b1 joins edges 1-2 and 0-3, giving a line of constant y.
                Vector3
                    a0 = Vector3.Lerp(face.verts[0].position, face.verts[1].position, (i + 0.5f) * gap),
                    a1 = Vector3.Lerp(face.verts[3].position, face.verts[2].position, (i + 0.5f) * gap);


                // Lines are parented under the face object from CreateMesh, so CreateMesh must run
                // first.
                GenLine(a0, a1, model.lineMat, 0.02f).SetParent(face.face);

                Vector3
                    b0 = Vector3.Lerp(face.verts[1].position, face.verts[2].position, (i + 0.5f) * gap),
                    b1 = Vector3.Lerp(face.verts[0].position, face.verts[3].position, (i + 0.5f) * gap);


                GenLine(b0, b1, model.lineMat, 0.02f).SetParent(face.face);
            }




        }
    }

    /// <summary>
    /// Point (i, j) is where constant-x line i meets constant-y line j. Each point gets a piece
    /// from chessPrefab and a FaceChessGrid keyed by (i, j). fi counts faces in array order, so it
    /// matches the faces indices used by the neighbour lookups and RPCs.
    /// </summary>
    public static
        void
        GenPoints()
    {
        Go_12_ModelMgr model = FindAnyObjectByType<Go_12_ModelMgr>();
        int fi = 0;
        foreach (var face in model.faces)
        {
            face.grids.Clear();
            float gap = 1.0f / model.segment;

            for (int i = 0; i < model.segment; i++)
            {
                Vector3
                    a0 = Vector3.Lerp(face.verts[0].position, face.verts[1].position, (i + 0.5f) * gap),
                    a1 = Vector3.Lerp(face.verts[3].position, face.verts[2].position, (i + 0.5f) * gap);
                for (int j = 0; j < model.segment; j++)
                {
                    Vector3
                    b0 = Vector3.Lerp(face.verts[1].position, face.verts[2].position, (j + 0.5f) * gap),
                    b1 = Vector3.Lerp(face.verts[0].position, face.verts[3].position, (j + 0.5f) * gap);

                    Vector3
                        crosspoint =
                        default;
                    // If the intersection fails, it is retried with the first direction reversed;
                    // if both attempts fail, crosspoint stays at Vector3.zero and the piece is
                    // placed there.
                    if (
                        LineLineIntersection
                        (
                        out Vector3 result,
                        a0, (a1 - a0),
                        b0, (b1 - b0)))
                    {
                        crosspoint =
                        result;
                    }
                    else
                    {
                        if (
                        LineLineIntersection
                        (
                        out Vector3 result2,
                        a0, (a0 - a1),
                        b0, (b1 - b0)))
                        {
                            crosspoint =
                            result2;
                        }
                    }
                    // The piece faces along b1 - b0, its up axis points against localUp, and it is
                    // parented under the face object.
                    GameObject chess =
                        GameObject.Instantiate(
                            model.chessPrefab,
                            crosspoint,
                            Quaternion.LookRotation(b1 - b0, -face.localUp),
                            face.face
                            );
                    face.grids[new(i, j)] =
                        new FaceChessGrid(
                            crosspoint,
                            new(i, j),
                            chess.GetComponent<BWPiece>(),
                            fi
                            );




                }
            }
            fi++;
        }
    }

    /// <summary>
    /// Acts on the found model and sends no message; ShowAllWhite and ShowAllNull do the same with
    /// white and empty.
    /// </summary>
    public static void ShowAllBlack()
    {
        var model = FindAnyObjectByType<Go_12_ModelMgr>();
        foreach (var face in model.faces)
        {
            foreach (var grid in face.grids)
            {
                grid.Value.State = GridBWState.Black;
            }
        }
    }

    public static void ShowAllWhite()
    {
        var model = FindAnyObjectByType<Go_12_ModelMgr>();
        foreach (var face in model.faces)
        {
            foreach (var grid in face.grids)
            {
                grid.Value.State = GridBWState.White;
            }
        }
    }

    public static void ShowAllNull()
    {
        var model = FindAnyObjectByType<Go_12_ModelMgr>();
        foreach (var face in model.faces)
        {
            foreach (var grid in face.grids)
            {
                grid.Value.State = GridBWState.Null;
            }
        }
    }

    /// <summary>
    /// Labels are numbered from 1 in faces order, so face index k shows k + 1.
    /// </summary>
    public static void CreateTexts()
    {
        var model = FindAnyObjectByType<Go_12_ModelMgr>();
        int i = 1;
        foreach (var face in model.faces)
        {
            // The label sits at the midpoint of the 0-2 diagonal, moved back by 0.01 times
            // localUp, so the gap grows with the length of localUp.
            Vector3 pos =
                (face.verts[0].position + face.verts[2].position) / 2
                - face.localUp * 0.01f;
            Vector3 forward =
                (face.verts[0].position - face.verts[2].position);
            Vector3 up =
                face.localUp;

            GameObject obj =
                Instantiate(model.textPrefab, face.face);

            obj.transform.position = pos;
            // The label's forward axis points along localUp and its up axis along the diagonal
            // from corner 2 to corner 0.
            obj.transform.rotation = Quaternion.LookRotation(up, forward);

            obj.GetComponentInChildren<Text>().text =
                i.ToSafeString();
            i++;



        }
    }

    /// <summary>
    /// Intersects p1 + s·v1 with p2 + t·v2. The lines count as meeting when (p2 - p1)·N is within
    /// ±0.01 of zero, and then s = (C·N) / |N|². Example: p1 = (0,0,0), v1 = (2,0,0), p2 =
    /// (1,-1,0), v2 = (0,2,0) give N = (0,0,4), C = (0,0,2) and s = 8 / 16 = 0.5, so the result is
    /// (1,0,0).
    /// </summary>
    public static bool LineLineIntersection(out Vector3 intersection, Vector3 p1, Vector3 v1, Vector3 p2, Vector3 v2)
    {
        intersection = Vector3.zero;
        // This rejects only a dot product of exactly 1, for example two identical unit directions.
        if (Vector3.Dot(v1, v2) == 1) return false;
        Vector3 adjVector = p2 - p1;

        Vector3 N = Vector3.Cross(v1, v2);
        Vector3 C = Vector3.Cross(adjVector, v2);

        float coplanarityTest = Vector3.Dot(adjVector, N);
        if (coplanarityTest < 0.01f && coplanarityTest > -0.01f) // basically if coplanarityTest == 0
        {
            float s = Vector3.Dot(C, N) / N.sqrMagnitude;
            intersection = p1 + (v1 * s);
            return true;
        }
        else
        {
            return false;
        }
    }
}

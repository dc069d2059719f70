/*
 * Data types for a board laid on the faces of a model. Each FaceChessGrid records the index of its
 * face, and each Face maps grid coordinates to its cells and can step along the edge between two
 * corner vertices.
 */
using AYellowpaper.SerializedCollections;
using UnityEngine;

[System.Serializable]

public class FaceChessGrid : ChessGridBase
{
    public override Vector3 WorldUp => Piece.transform.up;

    public override bool HasForwardDir => false;

    public int parentFace;

    public FaceChessGrid(Vector3 localPos, Vector2Int coord, PieceBase p, int parentFace) : base(localPos, coord, p, null)
    {
        this.parentFace = parentFace;
    }
}
[System.Serializable]

public class Face
{
    public Vector3 localUp;
    public Transform[] verts;
    public Transform face;
    public SerializedDictionary<Vector2Int, FaceChessGrid> grids;

    /// <summary>
    /// Corners map to 0=(0,0), 1=(segment-1,0), 2=(segment-1,segment-1) and 3=(0,segment-1), and
    /// count steps from fromVert toward toVert. With segment 5, going from 1 to 0 with count 1
    /// gives (3,0). Any other vertex pair logs and returns null.
    /// </summary>
    public FaceChessGrid GetEdgeGrid(int fromVert, int toVert, int count)
    {
        // segment is read from the scene's Go_12_ModelMgr on every call.
        int segment = Object.FindAnyObjectByType<Go_12_ModelMgr>().segment;

        if (fromVert == 0)
        {
            if (toVert == 1)
                return grids[new Vector2Int(count, 0)];
            else if (toVert == 3)
                return grids[new Vector2Int(0, count)];
        }

        if (fromVert == 1)
        {
            if (toVert == 2)
                return grids[new Vector2Int(segment - 1, count)];
            else if (toVert == 0)
                return grids[new Vector2Int(segment - count - 1, 0)];
        }

        if (fromVert == 2)
        {
            if (toVert == 1)
                return grids[new Vector2Int(segment - 1, segment - 1 - count)];
            else if (toVert == 3)
                return grids[new Vector2Int(segment - 1 - count, segment - 1)];
        }

        if (fromVert == 3)
        {
            if (toVert == 2)
                return grids[new Vector2Int(count, segment - 1)];
            else if (toVert == 0)
                return grids[new Vector2Int(0, segment - 1 - count)];
        }

        Debug.Log("Error");
        return null;
    }

    public int GetOppositeVertID(int vert)
    {
        // Moves two places round the vertex ring: with four verts, 1 gives 3 and 3 gives 5 % 4 =
        // 1.
        vert = vert + 2;
        return vert % verts.Length;
    }
}

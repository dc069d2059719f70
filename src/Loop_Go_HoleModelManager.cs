/*
 * Lays out the hole variant of the board. It picks a prefab by the room's map id and size mode,
 * then tiles totalPartSize by totalPartSize copies, each wrapped in a hole-aware section.
 */
using System.Collections.Generic;
using UnityEngine;

public class Loop_Go_HoleModelManager: Loop_Go_ModelManager
{
    public GameObject[] standard_holePrefabs;
    public GameObject[] mini_holePrefabs;
    protected override GameObject GetPrefab()
    {
        bool isMini = ChessRoomManager.Instance.myRoom.roomUnique.isMini;
        int index = ChessRoomManager.Instance.myRoom.roomUnique.mapId;
        if (isMini)
        {
            baseSize = new Vector2Int(9, 9);
            boardScale = 2.1f;
        }
        return isMini?mini_holePrefabs[index]:standard_holePrefabs[index];
    }
    public override void InitModel()
    {
        var currentPreFab = GetPrefab();
        boardParts = new List<Loop_Go_BoardPart>();
        // Centres the tiled block. With 3 parts, size 9 and scale 2.1, contentSize is (1.5 - 0.5)
        // * 9 * 2.1 = 18.9, and parts at 0, 18.9 and 37.8 centre on zero.
        float contentSize = (totalPartSize / 2f - 0.5f) * baseSize.x * boardScale;
        transform.position = new Vector3(-contentSize, 0, -contentSize);
        for (int x = 0; x < totalPartSize; x++)
        {
            for (int y = 0; y < totalPartSize; y++)
            {
                Vector2Int coord = new Vector2Int(x, y);
                GameObject quad = Instantiate(currentPreFab, transform);
                quad.transform.localPosition = boardScale * new Vector3(coord.x * baseSize.x, 0, coord.y * baseSize.y);
                quad.name = coord.ToString();
                boardParts.Add(new Loop_Go_HoleBoardPart(coord,quad.transform,quad.transform.Find("Origin"),baseSize.x));
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class UserCountInGame
{
    public RoomUnique roomUnique;
    public int count;

    public UserCountInGame(){}

    public UserCountInGame(RoomUnique roomUnique)
    {
        this.roomUnique = roomUnique;
    }
}

public class OnlineUserQuery : MonoBehaviour, ILocalized
{
    public List<UserCountInGame> counters;

    private Text txt_count;

    public bool isSetTextToFirstCounter;

    public RoomUnique myRoom;

    void Awake()
    {
        txt_count = GetComponent<Text>();

        txt_count.text = $"{LanguageDic.Instance.GetCurrentLanguage("用户人数")}：0";
    }

    /// <summary>
    /// Runs after Awake, so the label already shows zero. myRoom keeps its Inspector value when
    /// there is no room manager or no room.
    /// </summary>
    private void Start() {
        var chessRoomManager = FindObjectOfType<ChessRoomManager>();

        if(chessRoomManager != null && chessRoomManager.myRoom != null)
        {
            myRoom = chessRoomManager.myRoom.roomUnique;
        }
    }

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so a disabled label gets no messages or
    /// language changes.
    /// </summary>
    void OnEnable()
    {
        ChessMessageManager.OnMessageReceived.AddListener(MessageReceived);

        Menu.OnLanguageChanged += ChangeLanguage;
    }

    void OnDisable()
    {
        ChessMessageManager.OnMessageReceived.RemoveListener(MessageReceived);

        Menu.OnLanguageChanged -= ChangeLanguage;
    }

    /// <summary>
    /// Returns 0 both before any counter list has arrived and when the room has no entry. The first
    /// entry is the server's total, whose default roomUnique would match Go_12 without a time limit.
    /// </summary>
    public int GetCount(RoomUnique roomUnique)
    {
        if(counters == null)
        {
            return 0;
        }
        foreach(var item in counters.Skip(1))
        {
            if(item.roomUnique == roomUnique)
            {
                return item.count;
            }
        }
        return 0;
    }

    void MessageReceived(ChessGameType t, string m, NetworkParas e)
    {
        if(m != "Query") return;
        
        // The first parameter carries the whole list, which replaces the previous one rather than
        // merging into it.
        this.counters = e.data.GetJArray("0").Deserialize<List<UserCountInGame>>();
        
        // For other game types the entry is matched on type, isMini and mapId only.
        if(myRoom.type != ChessGameType.InternationalChess)
        {
            txt_count.text = $"{LanguageDic.Instance.GetCurrentLanguage("用户人数")}：{counters.FirstOrDefault((v) => IsSameGame(v.roomUnique, myRoom))?.count ?? 0}";
        }
        else
        {
            // For international chess the text only changes when isSetTextToFirstCounter is set,
            // and then shows the first entry.
            if(isSetTextToFirstCounter && counters.Count > 0)
            {
                txt_count.text = $"{LanguageDic.Instance.GetCurrentLanguage("用户人数")}：{counters[0].count}";
            }
        }
    }

    bool IsSameGame(RoomUnique u1, RoomUnique u2)
    {
        return u1.type == u2.type
        && u1.isMini == u2.isMini
        && u1.mapId == u2.mapId;
    }

    /// <summary>
    /// Uses the matched entry, as a Query message does (the first entry for international chess).
    /// Nothing changes before the first Query message arrives.
    /// </summary>
    public void ChangeLanguage()
    {
        if(counters != null && counters.Count > 0)
        {
            var counter = myRoom.type != ChessGameType.InternationalChess ? counters.FirstOrDefault((v) => IsSameGame(v.roomUnique, myRoom)) : counters[0];
            txt_count.text = $"{LanguageDic.Instance.GetCurrentLanguage("用户人数")}：{counter?.count ?? 0}";
        }
    }
}

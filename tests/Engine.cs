using Unity.Netcode;
using UnityEngine;
using Xunit;

[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection
{
}

/// <summary>The start's own scenes in this process: scene 0 without a server, then a game in single mode.</summary>
public static class Engine
{
    static bool started;

    public static T LoadGame<T>(ChessGameType type, TimeLimitType limit = TimeLimitType.NoLimit) where T : GameManagerBase
    {
        if (!started)
        {
            Program.Port = (ushort)Proc.FreePort();
            RpcPatcher.PatchAll(typeof(DBManager).Assembly);
            Scenes.RegisterAll();
            SceneRegistry.Load(0, null);
            Frames(1);
            started = true;
        }
        Menu.isCn = true;
        GameManagerBase.offlineMode = true;
        ChessRoomManager.Instance.myRoom = new RoomInfo(new RoomUnique { type = type, timeLimitType = limit }, 1, 0);
        SceneRegistry.Load(-1, type.ToString());
        Frames(2);
        return UnityEngine.Object.FindAnyObjectByType<T>();
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            PlayerLoop.RunFrame();
        }
    }

    /// <summary>A left click where the camera sees the world point, then two frames.</summary>
    public static void Tap(Vector3 world)
    {
        Input.Click(Camera.main.WorldToScreenPoint(world));
        Frames(2);
    }

    /// <summary>Black may not play s, whose neighbours are all white; black at p takes white q, whose last liberty
    /// p was; white may not take back at q at once, only after black at a and white at b.</summary>
    public static void SuicideIsRefusedAndKoWaitsAMove(ChessGridBase q, ChessGridBase p, ChessGridBase s,
        Func<ChessGridBase, IEnumerable<ChessGridBase>> neighbours, ChessGridBase a, ChessGridBase b)
    {
        const GridBWState B = GridBWState.Black, W = GridBWState.White, E = GridBWState.Null;
        foreach (var g in neighbours(q).Where(g => g != p)) g.State = B;
        foreach (var g in neighbours(p).Where(g => g != q).Append(q).Concat(neighbours(s))) g.State = W;
        string Current() => TextAt("Canvas/txt_current");
        Tap(s.WorldPos);
        Assert.Equal((E, "黑子"), (s.State, Current()));
        Tap(p.WorldPos);
        Assert.Equal((B, E, "白子"), (p.State, q.State, Current()));
        Tap(q.WorldPos);
        Assert.Equal((B, E, "白子"), (p.State, q.State, Current()));
        Tap(a.WorldPos);
        Tap(b.WorldPos);
        Tap(q.WorldPos);
        Assert.Equal((E, W, "黑子"), (p.State, q.State, Current()));
    }

    /// <summary>Holds the up scroll button down until the middle copy has gone round past z 0 (at most 100 frames); gives
    /// the lowest z any copy reached and where the middle copy ended.</summary>
    public static (float lowest, float middle) HoldScrollUp(UnityEngine.EventSystems.EventTrigger up, Transform[] boards)
    {
        up.triggers.First(e => e.eventID == UnityEngine.EventSystems.EventTriggerType.PointerDown).callback.Invoke(null);
        float lowest = 0;
        for (int i = 0; i < 100 && boards[1].position.z < 0; i++)
        {
            System.Threading.Thread.Sleep(5);
            Frames(1);
            lowest = Math.Min(lowest, boards.Min(b => b.position.z));
        }
        return (lowest, boards[1].position.z);
    }

    public static string TextAt(string path)
    {
        var parts = path.Split('/', 2);
        var root = SceneRegistry.Roots().First(r => r.name == parts[0]);
        var t = root.transform.Find(parts[1]);
        return t != null && t.gameObject.activeInHierarchy ? t.GetComponent<UnityEngine.UI.Text>().text : null;
    }
}

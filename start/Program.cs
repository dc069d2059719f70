using System;
using System.IO;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// The start: what Unity's player would do. Reads the arguments, registers the scenes and prefabs,
/// patches the RPC methods, loads scene 0 and runs the player loop.
/// </summary>
public static class Program
{
    public static bool IsServer;
    public static ushort Port = 7777;

    public static int Main(string[] args)
    {
        string data = Directory.GetCurrentDirectory();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--server": IsServer = true; break;
                case "--port": Port = ushort.Parse(args[++i]); break;
                case "--data": data = args[++i]; break;
                default:
                    Console.Error.WriteLine("usage: start [--server] [--port N] [--data DIR]");
                    return 2;
            }
        }
        Directory.CreateDirectory(data);
        Application.dataPath = Path.GetFullPath(data);
        RpcPatcher.PatchAll(typeof(DBManager).Assembly);
        Scenes.RegisterAll();
        if (!IsServer)
        {
            Driver.Attach();
        }
        SceneRegistry.Load(0, null);
        PlayerLoop.Run();
        return 0;
    }
}

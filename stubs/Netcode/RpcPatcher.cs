// Stand-in for Unity Netcode: RPC routing, done at start-up with Harmony prefixes instead of Unity's build-time rewriting.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>
    /// Puts a prefix on every [Rpc], [ServerRpc] and [ClientRpc] method of the game's NetworkBehaviours.
    /// The prefix decides where the call runs: here (the body goes on), or on the other side (the arguments
    /// are serialised and sent, and the body is skipped here). The receiving side runs the body on the main
    /// thread, on the live instance of the same NetworkBehaviour type.
    /// </summary>
    public static class RpcPatcher
    {
        private enum Route
        {
            Server,        // SendTo.Server, [ServerRpc]
            Targets,       // SendTo.SpecifiedInParams
            AllClients,    // [ClientRpc]
        }

        private sealed class RpcMethod
        {
            public MethodInfo Method;
            public string Key;
            public string Name;
            public Type[] ParameterTypes;
            public Route Route;
        }

        private static readonly object sync = new object();
        private static readonly HashSet<Assembly> patchedAssemblies = new HashSet<Assembly>();
        private static readonly Dictionary<string, RpcMethod> byKey = new Dictionary<string, RpcMethod>();
        private static readonly Dictionary<RuntimeMethodHandle, RpcMethod> byHandle = new Dictionary<RuntimeMethodHandle, RpcMethod>();
        private static readonly Dictionary<string, NetworkBehaviour> targetCache = new Dictionary<string, NetworkBehaviour>();
        private static Harmony harmony;

        // Set by Receive just before it invokes the original method, so that the prefix lets that one call run.
        [ThreadStatic] private static RuntimeMethodHandle passMethod;
        [ThreadStatic] private static object passInstance;

        /// <summary>Patches the RPC methods of every NetworkBehaviour subclass in the assembly (once per assembly).</summary>
        public static void PatchAll(Assembly gameAssembly)
        {
            if (gameAssembly == null) throw new ArgumentNullException(nameof(gameAssembly));
            lock (sync)
            {
                if (!patchedAssemblies.Add(gameAssembly)) return;
                harmony ??= new Harmony("unity.netcode.standin.rpc");
                var prefix = new HarmonyMethod(typeof(RpcPatcher).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static));

                Type[] types;
                try { types = gameAssembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }

                foreach (var type in types)
                {
                    if (!type.IsClass || !typeof(NetworkBehaviour).IsAssignableFrom(type)) continue;
                    const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    foreach (var m in type.GetMethods(all))
                    {
                        Route? route = RouteOf(m);
                        if (route == null) continue;
                        var rpc = new RpcMethod
                        {
                            Method = m,
                            Key = KeyOf(m),
                            Name = $"{type.Name}.{m.Name}",
                            ParameterTypes = m.GetParameters().Select(p => p.ParameterType).ToArray(),
                            Route = route.Value,
                        };
                        harmony.Patch(m, prefix: prefix);
                        byKey[rpc.Key] = rpc;
                        byHandle[m.MethodHandle] = rpc;
                    }
                }
            }
        }

        private static Route? RouteOf(MethodInfo m)
        {
            var rpc = m.GetCustomAttribute<RpcAttribute>(false);
            if (rpc != null) return rpc.Target == SendTo.Server ? Route.Server : Route.Targets;
            if (m.GetCustomAttribute<ServerRpcAttribute>(false) != null) return Route.Server;
            if (m.GetCustomAttribute<ClientRpcAttribute>(false) != null) return Route.AllClients;
            return null;
        }

        private static string KeyOf(MethodInfo m)
            => $"{m.DeclaringType.FullName}.{m.Name}({string.Join(",", m.GetParameters().Select(p => p.ParameterType.FullName))})";

        // ---------------------------------------------------------------- calling side

        private static bool Prefix(object __instance, object[] __args, MethodBase __originalMethod)
        {
            if (passInstance != null)
            {
                bool mine = ReferenceEquals(passInstance, __instance) && passMethod.Equals(__originalMethod.MethodHandle);
                passInstance = null;
                passMethod = default;
                if (mine) return true;
            }
            if (!byHandle.TryGetValue(__originalMethod.MethodHandle, out var rpc)) return true;

            var nm = NetworkManager.Singleton;
            if (nm == null || !nm.IsListening)
            {
                Debug.LogError($"RPC {rpc.Name} called while the network is not running; ignored");
                return false;
            }

            switch (rpc.Route)
            {
                case Route.Server:
                    if (nm.IsServer) return true;
                    {
                        byte[] payload = Encode(rpc, __instance, __args);
                        if (payload != null && !nm.SendToServer(payload))
                            Debug.LogError($"RPC {rpc.Name}: could not send to the server");
                    }
                    return false;

                case Route.Targets:
                    if (!nm.IsServer)
                    {
                        Debug.LogError($"RPC {rpc.Name} (SendTo.SpecifiedInParams) can only be called on the server; ignored");
                        return false;
                    }
                    {
                        var ids = TargetsOf(rpc, __args).Distinct().Where(nm.IsClientConnected).ToList();
                        if (ids.Count == 0) return false;
                        byte[] payload = Encode(rpc, __instance, __args);
                        if (payload == null) return false;
                        foreach (var id in ids) nm.SendToClient(id, payload);
                    }
                    return false;

                case Route.AllClients:
                    if (!nm.IsServer)
                    {
                        Debug.LogError($"RPC {rpc.Name} (to clients) can only be called on the server; ignored");
                        return false;
                    }
                    {
                        var ids = nm.ConnectedClientsIds.ToList();
                        if (ids.Count > 0)
                        {
                            byte[] payload = Encode(rpc, __instance, __args);
                            if (payload != null)
                                foreach (var id in ids) nm.SendToClient(id, payload);
                        }
                    }
                    return false;
            }
            return true;
        }

        private static IEnumerable<ulong> TargetsOf(RpcMethod rpc, object[] args)
        {
            for (int i = 0; i < rpc.ParameterTypes.Length; i++)
                if (rpc.ParameterTypes[i] == typeof(RpcParams) && args[i] is RpcParams p)
                    foreach (var id in p.TargetClientIds) yield return id;
        }

        private static byte[] Encode(RpcMethod rpc, object instance, object[] args)
        {
            try
            {
                var w = new FastBufferWriter();
                w.WriteByte(NetworkManager.MsgRpc);
                w.WriteString(rpc.Key);
                w.WriteString(instance.GetType().FullName);
                for (int i = 0; i < rpc.ParameterTypes.Length; i++)
                {
                    if (rpc.ParameterTypes[i] == typeof(RpcParams)) continue;
                    RpcArgs.Write(w, rpc.ParameterTypes[i], args[i]);
                }
                return w.ToArray();
            }
            catch (Exception e)
            {
                Debug.LogError($"RPC {rpc.Name}: cannot serialise the arguments: {e}");
                return null;
            }
        }

        // ---------------------------------------------------------------- receiving side (main thread)

        /// <summary>Runs an incoming call. Called by NetworkManager's pump with the payload after the message kind.</summary>
        internal static void Receive(byte[] payload, int offset, bool onServer, ulong senderClientId)
        {
            RpcMethod rpc;
            object[] args;
            string instanceType;
            try
            {
                var r = new FastBufferReader(payload, offset);
                string key = r.ReadString();
                instanceType = r.ReadString();
                if (key == null || !byKey.TryGetValue(key, out rpc))
                {
                    Debug.LogError($"RPC from {senderClientId}: unknown method {key}");
                    return;
                }
                bool serverBound = rpc.Route == Route.Server;
                if (serverBound != onServer)
                {
                    Debug.LogError($"RPC {rpc.Name} from {senderClientId} is not meant to run on the {(onServer ? "server" : "client")}; ignored");
                    return;
                }
                args = new object[rpc.ParameterTypes.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    var t = rpc.ParameterTypes[i];
                    args[i] = t == typeof(RpcParams) ? new RpcParams { Receive = { SenderClientId = senderClientId } } : RpcArgs.Read(r, t);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"RPC from {senderClientId}: malformed message: {e.Message}");
                return;
            }

            var target = FindTarget(rpc.Method.DeclaringType, instanceType);
            if (target == null)
            {
                Debug.LogError($"RPC {rpc.Name}: no live {rpc.Method.DeclaringType.Name} here to run it on; dropped");
                return;
            }

            passMethod = rpc.Method.MethodHandle;
            passInstance = target;
            try
            {
                rpc.Method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"RPC {rpc.Name}: {e.InnerException}");
            }
            catch (Exception e)
            {
                Debug.LogError($"RPC {rpc.Name}: {e}");
            }
            finally
            {
                passInstance = null;
                passMethod = default;
            }
        }

        /// <summary>
        /// Finds the object to run on by type alone: the cached behaviour if it is still active,
        /// otherwise the live one whose runtime type name matches, otherwise the first live
        /// instance of the declaring type. Netcode itself delivers a call to the exact
        /// NetworkObject and behaviour it was made on. Here, with two spawned instances of one
        /// type, a call made on one can run on the other.
        /// </summary>
        private static NetworkBehaviour FindTarget(Type declaring, string instanceType)
        {
            string cacheKey = declaring.FullName + "|" + instanceType;
            if (targetCache.TryGetValue(cacheKey, out var cached) && cached != null && cached.gameObject.activeInHierarchy)
                return cached;
            NetworkBehaviour fallback = null;
            foreach (var nb in UnityEngine.Object.FindObjectsOfType<NetworkBehaviour>())
            {
                if (!declaring.IsInstanceOfType(nb)) continue;
                if (nb.GetType().FullName == instanceType) { fallback = nb; break; }
                fallback ??= nb;
            }
            if (fallback != null) targetCache[cacheKey] = fallback;
            else targetCache.Remove(cacheKey);
            return fallback;
        }
    }

    /// <summary>
    /// Writes and reads RPC arguments by their declared parameter type: the game's RPCs take strings, bools,
    /// ints, ulongs, enums (int-based) and INetworkSerializable values.
    /// </summary>
    internal static class RpcArgs
    {
        /// <summary>
        /// Any enum goes as a 4-byte int through Convert.ToInt32, whatever its underlying type, and
        /// Read turns that int back into the enum. Netcode instead writes an enum at the size of
        /// its underlying type.
        /// </summary>
        public static void Write(FastBufferWriter w, Type t, object v)
        {
            if (t == typeof(string)) w.WriteString((string)v);
            else if (t == typeof(bool)) w.WriteUnmanaged((bool)v);
            else if (t == typeof(int) || t.IsEnum) w.WriteUnmanaged(Convert.ToInt32(v));
            else if (t == typeof(ulong)) w.WriteUnmanaged((ulong)v);
            else if (typeof(INetworkSerializable).IsAssignableFrom(t))
            {
                if (!t.IsValueType)
                {
                    w.WriteByte(v == null ? (byte)0 : (byte)1);
                    if (v == null) return;
                }
                ((INetworkSerializable)v).NetworkSerialize(new BufferSerializer<BufferSerializerWriter>(new BufferSerializerWriter(w)));
            }
            else throw new NotSupportedException($"Cannot send a {t}");
        }

        public static object Read(FastBufferReader r, Type t)
        {
            if (t == typeof(string)) return r.ReadString();
            if (t == typeof(bool)) return r.ReadUnmanaged<bool>();
            if (t == typeof(int)) return r.ReadUnmanaged<int>();
            if (t.IsEnum) return Enum.ToObject(t, r.ReadUnmanaged<int>());
            if (t == typeof(ulong)) return r.ReadUnmanaged<ulong>();
            if (typeof(INetworkSerializable).IsAssignableFrom(t))
            {
                if (!t.IsValueType && r.ReadByte() == 0) return null;
                object o = Activator.CreateInstance(t, nonPublic: true);
                ((INetworkSerializable)o).NetworkSerialize(new BufferSerializer<BufferSerializerReader>(new BufferSerializerReader(r)));
                return o;
            }
            throw new NotSupportedException($"Cannot receive a {t}");
        }
    }
}

// Stand-in for Unity Netcode: NetworkManager, a TCP server or client with connection events.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>
    /// Unity's ConnectionEvent also has PeerConnected and PeerDisconnected, and this stub has
    /// neither.
    /// </summary>
    public enum ConnectionEvent
    {
        ClientConnected,
        ClientDisconnected,
    }

    /// <summary>
    /// Unity's ConnectionEventData also carries PeerClientIds, which this stub lacks.
    /// </summary>
    public struct ConnectionEventData
    {
        public ConnectionEvent EventType;
        public ulong ClientId;
    }

    /// <summary>
    /// Only ClientId exists in this stub, while Unity's NetworkClient also has PlayerObject and
    /// OwnedObjects.
    /// </summary>
    public class NetworkClient
    {
        public ulong ClientId { get; internal set; }
    }

    /// <summary>
    /// Runs either a server listening on TCP (address, port) or a client connected to one. The server is
    /// client id 0; clients get 1, 2, 3… in order of connection, never reused. Socket reads happen on
    /// background threads; everything they bring (RPC calls, connection events) is handled on the main
    /// thread at the start of the next frame (PlayerLoop.EarlyUpdate).
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        internal const byte MsgAssignId = 1;
        internal const byte MsgRpc = 2;

        const int ConnectTimeoutMs = 3000;
        const int AssignIdTimeoutMs = 5000;

        public static NetworkManager Singleton { get; private set; }

        // Transport settings: the start sets these before StartServer / StartClient.
        public string address = "127.0.0.1";
        /// <summary>
        /// Address and port sit on NetworkManager in this stub, while in Unity they belong to the
        /// transport component's connection data.
        /// </summary>
        public ushort port = 7777;

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsListening => IsServer || IsClient;
        public ulong LocalClientId { get; private set; }

        /// <summary>On the server, the connected clients (not the server itself); on a client, its own id.</summary>
        public IReadOnlyList<ulong> ConnectedClientsIds => connectedIdsView;
        /// <summary>On the server, the connected clients by id; on a client, itself.</summary>
        public IReadOnlyDictionary<ulong, NetworkClient> ConnectedClients => connectedClients;

        public event Action OnServerStarted;
        public event Action OnClientStarted;
        public event Action<bool> OnClientStopped;
        /// <summary>
        /// Unity also raises OnClientConnectedCallback and OnClientDisconnectCallback, which this
        /// stub lacks, so here only OnConnectionEvent reports connections.
        /// </summary>
        public event Action<NetworkManager, ConnectionEventData> OnConnectionEvent;

        private readonly List<ulong> connectedIds = new List<ulong>();
        private readonly IReadOnlyList<ulong> connectedIdsView;
        private readonly Dictionary<ulong, NetworkClient> connectedClients = new Dictionary<ulong, NetworkClient>();
        private readonly Dictionary<ulong, Connection> clientConnections = new Dictionary<ulong, Connection>();
        private readonly ConcurrentDictionary<Connection, bool> allConnections = new ConcurrentDictionary<Connection, bool>();
        private readonly ConcurrentQueue<Incoming> incoming = new ConcurrentQueue<Incoming>();
        private TcpListener listener;
        private Connection serverConnection;
        private long lastClientId;
        private volatile int session;

        public NetworkManager()
        {
            connectedIdsView = connectedIds.AsReadOnly();
        }

        private void Awake()
        {
            Singleton = this;
            DontDestroyOnLoad(gameObject);
            PlayerLoop.EarlyUpdate += Pump;
        }

        private void OnDestroy()
        {
            PlayerLoop.EarlyUpdate -= Pump;
            CloseAll();
            if (ReferenceEquals(Singleton, this)) Singleton = null;
        }

        // ---------------------------------------------------------------- starting and stopping

        /// <summary>Listens on (address, port). OnServerStarted follows on the next frame.</summary>
        public bool StartServer()
        {
            if (IsListening)
            {
                Debug.LogError("NetworkManager: StartServer called while already running");
                return false;
            }
            TcpListener l;
            try
            {
                l = new TcpListener(IPAddress.Parse(address), port);
                l.Start();
            }
            catch (Exception e)
            {
                Debug.LogError($"NetworkManager: cannot listen on {address}:{port}: {e.Message}");
                return false;
            }
            int s = ++session;
            listener = l;
            IsServer = true;
            LocalClientId = ServerClientId;
            var thread = new Thread(() => AcceptLoop(l, s)) { IsBackground = true, Name = "Netcode accept" };
            thread.Start();
            Enqueue(s, IncomingKind.ServerStarted, null, null);
            return true;
        }

        private void AcceptLoop(TcpListener l, int s)
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = l.AcceptTcpClient(); }
                catch (Exception) { return; } // listener stopped
                Connection conn;
                try { conn = new Connection(tcp); }
                catch (Exception) { try { tcp.Close(); } catch (Exception) { } continue; }
                allConnections[conn] = true;
                if (session != s) { conn.Close(); allConnections.TryRemove(conn, out _); return; }
                conn.ClientId = (ulong)Interlocked.Increment(ref lastClientId);
                var hello = new byte[9];
                hello[0] = MsgAssignId;
                BitConverter.TryWriteBytes(new Span<byte>(hello, 1, 8), conn.ClientId);
                if (!conn.Send(hello)) { allConnections.TryRemove(conn, out _); continue; }
                Enqueue(s, IncomingKind.Connected, conn, null);
                conn.StartReading((k, c, p) => Enqueue(s, k, c, p), $"Netcode client {conn.ClientId}");
            }
        }

        /// <summary>
        /// Connects to (address, port) and waits for the server to hand out this client's id. On failure logs
        /// an error and returns false. OnClientStarted follows on the next frame.
        /// </summary>
        public bool StartClient()
        {
            if (IsListening)
            {
                Debug.LogError("NetworkManager: StartClient called while already running");
                return false;
            }
            var tcp = new TcpClient();
            Connection conn = null;
            ulong id;
            try
            {
                // This waits on the main thread for up to ConnectTimeoutMs and then
                // AssignIdTimeoutMs, and it reports failure through the return value. Unity's
                // StartClient instead returns once the transport starts and reports a failed
                // connection later through disconnect events.
                var connect = tcp.ConnectAsync(address, port);
                if (!connect.Wait(ConnectTimeoutMs)) throw new TimeoutException("timed out");
                conn = new Connection(tcp);
                conn.SetReadTimeout(AssignIdTimeoutMs);
                byte[] hello = conn.ReadFrame();
                if (hello == null || hello.Length != 9 || hello[0] != MsgAssignId)
                    throw new InvalidOperationException("the server did not assign a client id");
                id = BitConverter.ToUInt64(hello, 1);
                conn.SetReadTimeout(Timeout.Infinite);
            }
            catch (Exception e)
            {
                if (e is AggregateException a && a.InnerException != null) e = a.InnerException;
                Debug.LogError($"NetworkManager: cannot connect to {address}:{port}: {e.Message}");
                if (conn != null) conn.Close();
                else try { tcp.Close(); } catch (Exception) { }
                return false;
            }
            int s = ++session;
            serverConnection = conn;
            allConnections[conn] = true;
            IsClient = true;
            LocalClientId = id;
            connectedIds.Add(id);
            // A client lists itself in ConnectedClients in this stub, whereas in Unity reading
            // ConnectedClients on a client throws.
            connectedClients[id] = new NetworkClient { ClientId = id };
            conn.StartReading((k, c, p) => Enqueue(s, k, c, p), "Netcode server link");
            Enqueue(s, IncomingKind.ClientStarted, null, null);
            return true;
        }

        /// <summary>Closes every connection and the listener. Raises OnClientStopped on a client.</summary>
        public void Shutdown(bool discardMessageQueue = false)
        {
            // discardMessageQueue is ignored and everything closes at once. Unity's Shutdown
            // finishes later in the frame and, unless that flag is true, first sends the messages
            // still queued.
            bool wasClient = IsClient;
            CloseAll();
            // This always passes false for isHostClient, since the stub has no StartHost, unlike
            // Unity.
            if (wasClient) Raise(() => OnClientStopped?.Invoke(false), nameof(OnClientStopped));
        }

        private void CloseAll()
        {
            session++; // whatever is still queued belongs to the old session and is dropped
            IsServer = false;
            IsClient = false;
            try { listener?.Stop(); } catch (Exception) { }
            listener = null;
            serverConnection = null;
            foreach (var c in allConnections.Keys) c.Close();
            allConnections.Clear();
            clientConnections.Clear();
            connectedIds.Clear();
            connectedClients.Clear();
        }

        // ---------------------------------------------------------------- main-thread pump

        private void Enqueue(int s, IncomingKind kind, Connection conn, byte[] payload)
        {
            incoming.Enqueue(new Incoming { Session = s, Kind = kind, Connection = conn, Payload = payload });
        }

        private void Pump()
        {
            int n = incoming.Count;
            for (int i = 0; i < n && incoming.TryDequeue(out var item); i++)
            {
                if (item.Session != session)
                {
                    if (item.Kind == IncomingKind.Connected) item.Connection.Close();
                    continue;
                }
                try { Handle(item); }
                catch (Exception e) { Debug.LogError($"NetworkManager: {e}"); }
            }
        }

        private void Handle(Incoming item)
        {
            switch (item.Kind)
            {
                case IncomingKind.ServerStarted:
                    Raise(() => OnServerStarted?.Invoke(), nameof(OnServerStarted));
                    SpawnAll();
                    break;

                case IncomingKind.ClientStarted:
                    Raise(() => OnClientStarted?.Invoke(), nameof(OnClientStarted));
                    if (!IsClient) break;
                    RaiseConnectionEvent(ConnectionEvent.ClientConnected, LocalClientId);
                    SpawnAll();
                    break;

                case IncomingKind.Connected:
                    if (!IsServer) break;
                    {
                        ulong id = item.Connection.ClientId;
                        clientConnections[id] = item.Connection;
                        connectedIds.Add(id);
                        connectedClients[id] = new NetworkClient { ClientId = id };
                        RaiseConnectionEvent(ConnectionEvent.ClientConnected, id);
                    }
                    break;

                case IncomingKind.Data:
                    if (item.Payload.Length == 0 || item.Payload[0] != MsgRpc) break;
                    if (IsServer)
                    {
                        ulong id = item.Connection.ClientId;
                        if (clientConnections.TryGetValue(id, out var c) && c == item.Connection)
                            RpcPatcher.Receive(item.Payload, 1, true, id);
                    }
                    else if (IsClient && item.Connection == serverConnection)
                    {
                        RpcPatcher.Receive(item.Payload, 1, false, ServerClientId);
                    }
                    break;

                case IncomingKind.Closed:
                    allConnections.TryRemove(item.Connection, out _);
                    if (IsServer)
                    {
                        ulong id = item.Connection.ClientId;
                        if (clientConnections.TryGetValue(id, out var c) && c == item.Connection)
                        {
                            clientConnections.Remove(id);
                            connectedIds.Remove(id);
                            connectedClients.Remove(id);
                            RaiseConnectionEvent(ConnectionEvent.ClientDisconnected, id);
                        }
                    }
                    else if (IsClient && item.Connection == serverConnection)
                    {
                        ulong id = LocalClientId;
                        Debug.Log("NetworkManager: the server closed the connection");
                        CloseAll();
                        RaiseConnectionEvent(ConnectionEvent.ClientDisconnected, id);
                        Raise(() => OnClientStopped?.Invoke(false), nameof(OnClientStopped));
                    }
                    break;
            }
        }

        private void SpawnAll()
        {
            // Every NetworkBehaviour found here gets OnNetworkSpawn once. In Unity only behaviours
            // on spawned NetworkObjects get it, and they get it again each time their object is
            // respawned.
            foreach (var nb in FindObjectsOfType<NetworkBehaviour>())
            {
                if (nb.networkSpawned) continue;
                nb.networkSpawned = true;
                try { nb.OnNetworkSpawn(); }
                catch (Exception e) { Debug.LogError($"{nb.GetType().Name}.OnNetworkSpawn: {e}"); }
            }
        }

        private void RaiseConnectionEvent(ConnectionEvent type, ulong clientId)
        {
            var data = new ConnectionEventData { EventType = type, ClientId = clientId };
            Raise(() => OnConnectionEvent?.Invoke(this, data), nameof(OnConnectionEvent));
        }

        private static void Raise(Action raise, string what)
        {
            try { raise(); }
            catch (Exception e) { Debug.LogError($"NetworkManager.{what} handler: {e}"); }
        }

        // ---------------------------------------------------------------- sending (used by RpcPatcher)

        internal bool IsClientConnected(ulong clientId) => IsServer && clientConnections.ContainsKey(clientId);

        internal bool SendToServer(byte[] payload)
        {
            var c = serverConnection;
            return IsClient && c != null && c.Send(payload);
        }

        internal bool SendToClient(ulong clientId, byte[] payload)
        {
            return IsServer && clientConnections.TryGetValue(clientId, out var c) && c.Send(payload);
        }
    }
}

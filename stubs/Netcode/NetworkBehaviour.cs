// Stand-in for Unity Netcode: NetworkBehaviour, the base of scripts with RPCs.
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>
    /// Base of the game's networked scripts. Declares no Unity messages (a subclass's own private Awake would
    /// hide them): NetworkManager calls OnNetworkSpawn from its loop.
    /// </summary>
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        internal bool networkSpawned;

        public NetworkManager NetworkManager
        {
            get
            {
                var nm = NetworkManager.Singleton;
                return nm == null ? null : nm;
            }
        }

        public bool IsServer => NetworkManager?.IsServer ?? false;
        public bool IsClient => NetworkManager?.IsClient ?? false;

        /// <summary>Builds RPC targets: RpcTarget.Single(id, RpcTargetUse.Temp).</summary>
        public RpcTarget RpcTarget => RpcTarget.Shared;

        /// <summary>Called once, on the main thread, after the network has started.</summary>
        public virtual void OnNetworkSpawn() { }
    }
}

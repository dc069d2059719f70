// Stand-in for Unity Netcode: RPC attributes, targets and parameters.
using System;
using System.Collections.Generic;

namespace Unity.Netcode
{
    /// <summary>Where an [Rpc] method's call goes: the two targets the game uses.</summary>
    public enum SendTo
    {
        /// <summary>Runs on the server: at once when called there, sent to it when called on a client.</summary>
        Server,
        /// <summary>Called on the server: sent to the clients named by the RpcParams argument.</summary>
        SpecifiedInParams,
    }

    public enum RpcTargetUse
    {
        Temp,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public readonly SendTo Target;

        public RpcAttribute(SendTo target)
        {
            Target = target;
        }
    }

    /// <summary>Runs on the server; a client's call is sent there. Ownership is not checked.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    /// <summary>Called on the server: sent to every connected client, where the body runs.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    /// <summary>A set of client ids an RPC is sent to.</summary>
    public abstract class BaseRpcTarget
    {
        internal abstract IReadOnlyList<ulong> ClientIds { get; }
    }

    internal sealed class ListRpcTarget : BaseRpcTarget
    {
        private readonly ulong[] ids;
        internal ListRpcTarget(ulong[] ids) { this.ids = ids; }
        internal override IReadOnlyList<ulong> ClientIds => ids;
    }

    /// <summary>Builds targets. Reached through NetworkBehaviour.RpcTarget.</summary>
    public class RpcTarget
    {
        internal static readonly RpcTarget Shared = new RpcTarget();

        public BaseRpcTarget Single(ulong clientId, RpcTargetUse use) => new ListRpcTarget(new[] { clientId });
    }

    /// <summary>What the receiving side of an RPC learns of the call: the client id that sent it.</summary>
    public struct RpcReceiveParams
    {
        public ulong SenderClientId;
    }

    /// <summary>
    /// Extra parameter of an RPC. Its Target names the clients of a SendTo.SpecifiedInParams call. It is not
    /// sent: the receiving side gets one whose Receive.SenderClientId is the sender (the server's id 0 for a
    /// call the server makes itself).
    /// </summary>
    public struct RpcParams
    {
        public BaseRpcTarget Target;

        public RpcReceiveParams Receive;

        public IReadOnlyList<ulong> TargetClientIds => Target?.ClientIds ?? Array.Empty<ulong>();

        public static implicit operator RpcParams(BaseRpcTarget target) => new RpcParams { Target = target };
    }
}

// Stand-in for Unity Netcode: the TCP transport (length-prefixed frames) behind NetworkManager.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Unity.Netcode
{
    /// <summary>What a background thread hands to the main-thread pump.</summary>
    internal enum IncomingKind
    {
        ServerStarted,
        ClientStarted,
        Connected,
        Data,
        Closed,
    }

    internal sealed class Incoming
    {
        public int Session;
        public IncomingKind Kind;
        public Connection Connection;
        public byte[] Payload;
    }

    /// <summary>
    /// One TCP connection. A frame is a 4-byte little-endian length and that many payload bytes. Writes are
    /// synchronous under a lock; reads run on a background thread that reports each frame and the close.
    /// </summary>
    internal sealed class Connection
    {
        internal const int MaxFrame = 64 * 1024 * 1024;

        public ulong ClientId;
        private readonly TcpClient tcp;
        private readonly NetworkStream stream;
        private readonly object writeLock = new object();
        private int closed;

        public Connection(TcpClient tcp)
        {
            this.tcp = tcp;
            tcp.NoDelay = true;
            stream = tcp.GetStream();
        }

        public bool IsClosed => Volatile.Read(ref closed) != 0;

        /// <summary>Sends one frame; false if the connection is (or just became) closed.</summary>
        public bool Send(byte[] payload)
        {
            if (IsClosed) return false;
            var header = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(header, payload.Length);
            try
            {
                lock (writeLock)
                {
                    stream.Write(header, 0, 4);
                    stream.Write(payload, 0, payload.Length);
                }
                return true;
            }
            catch (Exception)
            {
                Close();
                return false;
            }
        }

        /// <summary>Reads one frame; null when the peer closed the connection.</summary>
        public byte[] ReadFrame()
        {
            var header = new byte[4];
            if (!ReadExactly(header)) return null;
            int len = System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(header);
            if (len < 0 || len > MaxFrame) throw new InvalidDataException($"Bad frame length {len}");
            var payload = new byte[len];
            if (!ReadExactly(payload)) return null;
            return payload;
        }

        private bool ReadExactly(byte[] buffer)
        {
            int got = 0;
            while (got < buffer.Length)
            {
                int n = stream.Read(buffer, got, buffer.Length - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }

        public void SetReadTimeout(int milliseconds) => stream.ReadTimeout = milliseconds;

        /// <summary>Starts the reader thread: each frame, then one Closed, goes to report.</summary>
        public void StartReading(Action<IncomingKind, Connection, byte[]> report, string name)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        byte[] frame = ReadFrame();
                        if (frame == null) break;
                        report(IncomingKind.Data, this, frame);
                    }
                }
                catch (Exception)
                {
                    // A reset or a close from this side ends the loop like an orderly close.
                }
                Close();
                report(IncomingKind.Closed, this, null);
            })
            { IsBackground = true, Name = name };
            thread.Start();
        }

        public void Close()
        {
            if (Interlocked.Exchange(ref closed, 1) != 0) return;
            try { tcp.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            try { tcp.Close(); } catch (Exception) { }
        }
    }
}

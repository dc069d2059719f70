// Stand-in for Unity Netcode: INetworkSerializable, BufferSerializer and the byte buffers behind them.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Unity.Collections;

namespace Unity.Netcode
{
    /// <summary>A type that writes and reads its own fields through a BufferSerializer.</summary>
    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    /// <summary>The reading or writing side behind a BufferSerializer.</summary>
    public interface IReaderWriter
    {
        bool IsReader { get; }
        bool IsWriter { get; }
        FastBufferReader GetFastBufferReader();
        FastBufferWriter GetFastBufferWriter();
    }

    /// <summary>A growable byte buffer that values are written to (native byte order; loopback only).</summary>
    public sealed class FastBufferWriter
    {
        // Marker types: a default parameter of one of these picks the SerializeValue overload.
        public struct ForPrimitives { }
        public struct ForEnums { }
        public struct ForNetworkSerializable { }

        /// <summary>
        /// Netcode's FastBufferWriter is a struct over a native buffer with a set size and maximum,
        /// and it must be disposed. This class is a MemoryStream that grows as needed and holds
        /// nothing to dispose.
        /// </summary>
        private readonly MemoryStream stream = new MemoryStream();

        public byte[] ToArray() => stream.ToArray();

        internal void WriteBytes(ReadOnlySpan<byte> data) => stream.Write(data);
        internal void WriteByte(byte b) => stream.WriteByte(b);

        internal void WriteUnmanaged<T>(T value) where T : unmanaged
        {
            WriteBytes(MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref value, 1)));
        }

        /// <summary>An int length (-1 for null) then the UTF-8 bytes.</summary>
        internal void WriteString(string s)
        {
            // Netcode writes a string as a uint character count and then the characters, two bytes
            // each unless one-byte chars are asked for. This stub writes a byte count and UTF-8
            // instead, so "é" gives a length of 2.
            if (s == null) { WriteUnmanaged(-1); return; }
            byte[] b = Encoding.UTF8.GetBytes(s);
            WriteUnmanaged(b.Length);
            WriteBytes(b);
        }
    }

    /// <summary>Reads values back from a byte array written by FastBufferWriter.</summary>
    public sealed class FastBufferReader
    {
        private readonly byte[] data;
        private int position;

        public FastBufferReader(byte[] data, int offset = 0)
        {
            this.data = data ?? Array.Empty<byte>();
            position = offset;
        }

        internal ReadOnlySpan<byte> ReadBytes(int count)
        {
            if (count < 0 || count > data.Length - position)
                throw new EndOfStreamException($"Tried to read {count} bytes at {position} of a {data.Length}-byte message");
            var span = new ReadOnlySpan<byte>(data, position, count);
            position += count;
            return span;
        }

        internal byte ReadByte() => ReadBytes(1)[0];

        internal T ReadUnmanaged<T>() where T : unmanaged => MemoryMarshal.Read<T>(ReadBytes(Unsafe.SizeOf<T>()));

        internal string ReadString()
        {
            int len = ReadUnmanaged<int>();
            if (len < 0) return null;
            return Encoding.UTF8.GetString(ReadBytes(len));
        }
    }

    /// <summary>The writing side for BufferSerializer.</summary>
    public struct BufferSerializerWriter : IReaderWriter
    {
        private readonly FastBufferWriter writer;
        public BufferSerializerWriter(FastBufferWriter writer) { this.writer = writer; }
        public bool IsReader => false;
        public bool IsWriter => true;
        public FastBufferReader GetFastBufferReader() => throw new InvalidOperationException("Cannot get a reader from a writer");
        public FastBufferWriter GetFastBufferWriter() => writer;
    }

    /// <summary>The reading side for BufferSerializer.</summary>
    public struct BufferSerializerReader : IReaderWriter
    {
        private readonly FastBufferReader reader;
        public BufferSerializerReader(FastBufferReader reader) { this.reader = reader; }
        public bool IsReader => true;
        public bool IsWriter => false;
        public FastBufferReader GetFastBufferReader() => reader;
        public FastBufferWriter GetFastBufferWriter() => throw new InvalidOperationException("Cannot get a writer from a reader");
    }

    /// <summary>
    /// Writes or reads values in one method, as INetworkSerializable.NetworkSerialize expects. The same call
    /// writes the field when writing and overwrites it when reading.
    /// </summary>
    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        private TReaderWriter impl;

        public BufferSerializer(TReaderWriter implementation) { impl = implementation; }

        public void SerializeValue(ref string s)
        {
            if (impl.IsReader) s = impl.GetFastBufferReader().ReadString();
            else impl.GetFastBufferWriter().WriteString(s);
        }

        public void SerializeValue<T>(ref T value, FastBufferWriter.ForPrimitives unused = default)
            where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>
            => SerializeUnmanaged(ref value);

        public void SerializeValue<T>(ref T[] value, FastBufferWriter.ForPrimitives unused = default)
            where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>
            => SerializeUnmanagedArray(ref value);

        public void SerializeValue<T>(ref T value, FastBufferWriter.ForEnums unused = default)
            where T : unmanaged, Enum
            => SerializeUnmanaged(ref value);

        public void SerializeValue<T>(ref T value, FastBufferWriter.ForNetworkSerializable unused = default)
            where T : INetworkSerializable, new()
        {
            if (impl.IsReader) value = new T();
            value.NetworkSerialize(this);
        }

        /// <summary>As a string: its UTF-8 length, then the bytes.</summary>
        public void SerializeValue(ref FixedString128Bytes value)
        {
            if (impl.IsReader) value = impl.GetFastBufferReader().ReadString();
            else impl.GetFastBufferWriter().WriteString(value.ToString());
        }

        private void SerializeUnmanaged<T>(ref T value) where T : unmanaged
        {
            if (impl.IsReader) value = impl.GetFastBufferReader().ReadUnmanaged<T>();
            else impl.GetFastBufferWriter().WriteUnmanaged(value);
        }

        private void SerializeUnmanagedArray<T>(ref T[] value) where T : unmanaged
        {
            if (impl.IsReader)
            {
                var r = impl.GetFastBufferReader();
                int len = r.ReadUnmanaged<int>();
                if (len < 0) { value = null; return; }
                value = MemoryMarshal.Cast<byte, T>(r.ReadBytes(checked(len * Unsafe.SizeOf<T>()))).ToArray();
            }
            else
            {
                var w = impl.GetFastBufferWriter();
                w.WriteUnmanaged(value == null ? -1 : value.Length);
                if (value != null) w.WriteBytes(MemoryMarshal.AsBytes(new ReadOnlySpan<T>(value)));
            }
        }
    }
}

// Stand-in for Unity.Collections: FixedString128Bytes and the few interfaces the Netcode stand-in needs.
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;

namespace Unity.Collections
{
    /// <summary>A list of unmanaged values with a length and a capacity (the part the stand-in needs).</summary>
    public interface INativeList<T> where T : unmanaged
    {
        int Length { get; set; }
        int Capacity { get; }
        bool IsEmpty { get; }
        T this[int index] { get; set; }
        void Clear();
    }

    /// <summary>Marks a fixed-size buffer holding UTF-8 text.</summary>
    public interface IUTF8Bytes
    {
    }

    /// <summary>Unity's allocator API; the game only imports it with `using static`.</summary>
    public static class AllocatorManager
    {
    }

    [InlineArray(FixedString128Bytes.UTF8MaxLengthInBytes)]
    internal struct FixedBytes128
    {
        private byte element0;
    }

    /// <summary>
    /// A string of at most 128 UTF-8 bytes, stored inline (the struct is unmanaged). Longer input is cut
    /// at the last whole character that fits.
    /// </summary>
    public struct FixedString128Bytes : INativeList<byte>, IUTF8Bytes, IEquatable<FixedString128Bytes>
    {
        public const int UTF8MaxLengthInBytes = 128;

        private int utf8LengthInBytes;
        private FixedBytes128 bytes;

        public FixedString128Bytes(string source)
        {
            utf8LengthInBytes = 0;
            bytes = default;
            if (string.IsNullOrEmpty(source)) return;
            Span<byte> span = bytes;
            int n = 0;
            foreach (Rune r in source.EnumerateRunes())
            {
                int len = r.Utf8SequenceLength;
                if (n + len > UTF8MaxLengthInBytes) break;
                r.EncodeToUtf8(span.Slice(n));
                n += len;
            }
            utf8LengthInBytes = n;
        }

        public static implicit operator FixedString128Bytes(string s) => new FixedString128Bytes(s);

        /// <summary>Length in UTF-8 bytes.</summary>
        public int Length
        {
            readonly get => utf8LengthInBytes;
            set
            {
                if (value < 0 || value > UTF8MaxLengthInBytes)
                    throw new ArgumentOutOfRangeException(nameof(value), $"Length {value} is outside 0..{UTF8MaxLengthInBytes}");
                Span<byte> span = bytes;
                if (value > utf8LengthInBytes) span.Slice(utf8LengthInBytes, value - utf8LengthInBytes).Clear();
                utf8LengthInBytes = value;
            }
        }

        public readonly int Capacity => UTF8MaxLengthInBytes;
        public readonly bool IsEmpty => utf8LengthInBytes == 0;

        public byte this[int index]
        {
            readonly get
            {
                if ((uint)index >= (uint)utf8LengthInBytes) throw new IndexOutOfRangeException();
                ReadOnlySpan<byte> span = bytes;
                return span[index];
            }
            set
            {
                if ((uint)index >= (uint)utf8LengthInBytes) throw new IndexOutOfRangeException();
                Span<byte> span = bytes;
                span[index] = value;
            }
        }

        public void Clear() => Length = 0;

        [UnscopedRef]
        private readonly ReadOnlySpan<byte> Used()
        {
            ReadOnlySpan<byte> span = bytes;
            return span.Slice(0, utf8LengthInBytes);
        }

        public readonly override string ToString() => Encoding.UTF8.GetString(Used());
        public readonly string ConvertToString() => ToString();

        public readonly bool Equals(FixedString128Bytes other) => Used().SequenceEqual(other.Used());
        public readonly override bool Equals(object obj) => obj is FixedString128Bytes f && Equals(f);
        public readonly override int GetHashCode()
        {
            var h = new HashCode();
            h.AddBytes(Used());
            return h.ToHashCode();
        }

        public static bool operator ==(FixedString128Bytes a, FixedString128Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString128Bytes a, FixedString128Bytes b) => !a.Equals(b);
    }
}

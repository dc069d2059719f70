// Stand-in for Unity.Collections: FixedString128Bytes, and AllocatorManager, which the game only imports.
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Unity.Collections
{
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
    /// A string of at most 128 UTF-8 bytes, stored inline. Longer input is cut at the last whole
    /// character that fits.
    /// </summary>
    public struct FixedString128Bytes
    {
        internal const int UTF8MaxLengthInBytes = 128;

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

        public readonly override string ToString()
        {
            ReadOnlySpan<byte> span = bytes;
            return Encoding.UTF8.GetString(span.Slice(0, utf8LengthInBytes));
        }
    }
}

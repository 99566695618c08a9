using System;
using System.Collections.Generic;

namespace UETK7.Data
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Every position where the pattern starts, in order; empty when there is none.
        /// </summary>
        public static int[] Locate(this byte[] data, byte[] pattern)
        {
            var positions = new List<int>();
            for (int i = 0; i <= data.Length - pattern.Length; i++)
            {
                int matched = 0;
                while (matched < pattern.Length && data[i + matched] == pattern[matched])
                    matched++;
                if (matched == pattern.Length)
                    positions.Add(i);
            }
            return positions.ToArray();
        }

        /// <summary>
        /// The bytes from start up to, but not including, end.
        /// </summary>
        public static byte[] GetByteRange(this byte[] data, int start, int end)
        {
            return data.GetBytesFromByteArray(start, end - start);
        }

        public static byte[] GetBytesFromByteArray(this byte[] data, int start, int count)
        {
            var bytes = new byte[count];
            Buffer.BlockCopy(data, start, bytes, 0, count);
            return bytes;
        }
    }
}

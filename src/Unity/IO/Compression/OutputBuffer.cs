namespace Unity.IO.Compression
{
    using System;

    /// <summary>
    /// Writes Deflate output into a caller's byte array: bits least-significant first, kept in a
    /// bit buffer until whole bytes can be written.
    /// </summary>
    internal class OutputBuffer
    {
        private byte[] byteBuffer;
        private int pos;
        private uint bitBuf;
        private int bitCount;

        /// <summary>
        /// Starts writing at the beginning of a new output array.
        /// </summary>
        internal void UpdateBuffer(byte[] output)
        {
            byteBuffer = output;
            pos = 0;
        }

        internal int BytesWritten
        {
            get { return pos; }
        }

        internal int FreeBytes
        {
            get { return byteBuffer.Length - pos; }
        }

        /// <summary>
        /// Despite the name, the number of bytes the pending bits may still take (one more than
        /// their whole bytes), which is how CopyEncoder counts it against FreeBytes.
        /// </summary>
        internal int BitsInBuffer
        {
            get { return (bitCount / 8) + 1; }
        }

        /// <summary>
        /// Writes the low n bits (n at most 16) of bits, least-significant bit first.
        /// </summary>
        internal void WriteBits(int n, uint bits)
        {
            bitBuf |= (bits & ((1u << n) - 1)) << bitCount;
            bitCount += n;
            if (bitCount >= 16)
            {
                byteBuffer[pos++] = (byte)bitBuf;
                byteBuffer[pos++] = (byte)(bitBuf >> 8);
                bitCount -= 16;
                bitBuf >>= 16;
            }
        }

        /// <summary>
        /// Writes the pending bits, padding the last byte with zero bits to a byte boundary.
        /// </summary>
        internal void FlushBits()
        {
            while (bitCount >= 8)
            {
                byteBuffer[pos++] = (byte)bitBuf;
                bitCount -= 8;
                bitBuf >>= 8;
            }
            if (bitCount > 0)
            {
                byteBuffer[pos++] = (byte)bitBuf;
                bitBuf = 0;
                bitCount = 0;
            }
        }

        /// <summary>
        /// Little-endian; call on a byte boundary (after FlushBits).
        /// </summary>
        internal void WriteUInt16(ushort value)
        {
            byteBuffer[pos++] = (byte)value;
            byteBuffer[pos++] = (byte)(value >> 8);
        }

        internal void WriteBytes(byte[] byteArray, int offset, int count)
        {
            if (bitCount == 0)
            {
                Array.Copy(byteArray, offset, byteBuffer, pos, count);
                pos += count;
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    WriteBits(8, byteArray[offset + i]);
                }
            }
        }
    }
}

/*
 * Writes a deflate stored block: a 3-bit header, byte alignment, LEN and its complement NLEN, then
 * raw bytes taken from the input.
 */
namespace Unity.IO.Compression
{
    using System;

    internal class CopyEncoder
    {
        private const int MaxUncompressedBlockSize = 0x10000;
        private const int PaddingSize = 5;

        public CopyEncoder()
        {
        }

        public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal)
        {
            int bytesToCopy = 0;
            if (input != null)
            {
                // The padding leaves room for the header byte and the four length bytes within the
                // free output space.
                bytesToCopy = Math.Min(input.Count, (output.FreeBytes - PaddingSize) - output.BitsInBuffer);
                // Caps a block at 65531 bytes so LEN fits the 16-bit field.
                if (bytesToCopy >= MaxUncompressedBlockSize - PaddingSize)
                {
                    bytesToCopy = MaxUncompressedBlockSize - PaddingSize;
                }
            }
            if (isFinal)
            {
                // Writes BFINAL in the low bit and BTYPE 00, which marks a stored block.
                output.WriteBits(3, 1);
            }
            else
            {
                output.WriteBits(3, 0);
            }
            output.FlushBits();
            WriteLenNLen((ushort) bytesToCopy, output);
            if ((input != null) && (bytesToCopy > 0))
            {
                output.WriteBytes(input.Buffer, input.StartIndex, bytesToCopy);
                input.ConsumeBytes(bytesToCopy);
            }
        }

        private void WriteLenNLen(ushort len, OutputBuffer output)
        {
            output.WriteUInt16(len);
            // NLEN is the one's complement of LEN, so a length of 5 is followed by 0xFFFA.
            output.WriteUInt16((ushort) ~len);
        }
    }
}

/*
 * Writes a Deflate stored block: a 3-bit header, padding to a byte boundary, the 16-bit length and
 * its one's complement, then that many raw bytes copied from the input. Each call consumes what it
 * writes, so repeated calls walk through the input block by block. A null input yields an empty
 * block.
 */
using System;
using EvneDor.Store.Core;
using UnityEngine;

namespace Unity.IO.Compression
{
    internal class CopyEncoder
    {
        // constants
        private const int PaddingSize = 5; // 3 bits (maximum) to finish the current block. 7 bits to byte-align.

        // The Deflate specification limits an uncompressed block to 65,535 bytes. There is an open issue to update
        // the specification in zip (http://www.pkware.com/documents/casestudies/APPNOTE.TXT) and the RFC 1951
        // (http://www.ietf.org/rfc/rfc1951.txt).
        // They have 16bit LEN field so we have this constant in order to limit the input that we take before encoding - https://github.com/dotnet/corefx/issues/17089
        private const int MaxUncompressedBlockSize = 65536;

        public CopyEncoder()
        {

        }

        //   Write an uncompressed block of data to the output stream.
        public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal)
        {
            int len = 0;
            if (input != null)
            {

                // Leaves room in the output for the header and alignment bits. For example, 100000
                // input bytes with 70000 free bytes and 3 buffered bits gives 69992, which the
                // next check caps at 65531.
                len = Math.Min(input.Count, output.FreeBytes - PaddingSize - output.BitsInBuffer);

                // https://github.com/dotnet/corefx/issues/15613 is tracking the 64k restriction, the OutputWindow changes break the 
                // 64k restriciton so we have to limit it to 64k bytes for the time being.
                if (len > MaxUncompressedBlockSize - PaddingSize)
                   len = MaxUncompressedBlockSize - PaddingSize;
            }

            // Write the block type;
            if (isFinal)
            {
                // The final block has a '1' bit after the block type.
                output.WriteBits(3, 1u);
            }
            else
            {
                // Writes the value 0 in 3 bits, meaning not final with block type 00 (stored). The
                // final branch writes 1, which sets only the final bit.
                output.WriteBits(3, 0u);
            }

            // Flush out any remaining non-byte aligned bits.
            output.FlushBits();

            // len is at most 65531 here, so the ushort cast keeps it intact.
            WriteLenNLen((ushort)len, output);

            if (len > 0)
            {
                output.WriteBytes(input.Buffer, input.StartIndex, len);
                input.ConsumeBytes(len);
            }
        }

        /// <summary>
        /// Readers check NLEN against LEN; for a len of 5, the pair written is 5 and 65530.
        /// </summary>
        private void WriteLenNLen(ushort len, OutputBuffer output)
        {
            // Write the length of the data to the output.
            output.WriteUInt16(len);

            // Calculate the one's complement representation of the length.
            ushort notLen = (ushort)~len;

            // Write it to the output.
            output.WriteUInt16(notLen);
        }
    }
}

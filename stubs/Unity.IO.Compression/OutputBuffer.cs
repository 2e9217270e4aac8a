// Stand-in for the Unity.IO.Compression library's deflate output buffer: writes bits least
// significant first into a byte array, as the deflate format lays them out.
using System;

namespace Unity.IO.Compression
{
    internal class OutputBuffer
    {
        byte[] m_Bytes;
        int m_End;
        uint m_BitBuffer;
        int m_BitCount;

        internal void UpdateBuffer(byte[] output)
        {
            m_Bytes = output;
            m_End = 0;
        }

        internal int BytesWritten
        {
            get { return m_End; }
        }

        internal int FreeBytes
        {
            get { return m_Bytes.Length - m_End; }
        }

        internal int BitsInBuffer
        {
            get { return (m_BitCount / 8) + 1; }
        }

        internal void WriteBits(int n, uint bits)
        {
            m_BitBuffer |= bits << m_BitCount;
            m_BitCount += n;
            while (m_BitCount >= 8)
            {
                m_Bytes[m_End++] = (byte)m_BitBuffer;
                m_BitBuffer >>= 8;
                m_BitCount -= 8;
            }
        }

        internal void FlushBits()
        {
            while (m_BitCount > 0)
            {
                m_Bytes[m_End++] = (byte)m_BitBuffer;
                m_BitBuffer >>= 8;
                m_BitCount = Math.Max(0, m_BitCount - 8);
            }
            m_BitBuffer = 0;
        }

        internal void WriteUInt16(ushort value)
        {
            m_Bytes[m_End++] = (byte)value;
            m_Bytes[m_End++] = (byte)(value >> 8);
        }

        /// <summary>
        /// Bytes are copied straight in even while bits are pending, unlike the library, which
        /// writes them shifted behind those bits when the bit count is not zero.
        /// </summary>
        internal void WriteBytes(byte[] byteArray, int offset, int count)
        {
            Array.Copy(byteArray, offset, m_Bytes, m_End, count);
            m_End += count;
        }
    }
}

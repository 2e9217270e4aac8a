// Stand-in for the Unity.IO.Compression library's deflate input window: the unread part of a
// byte buffer.
namespace Unity.IO.Compression
{
    internal class DeflateInput
    {
        internal byte[] Buffer { get; set; }
        internal int Count { get; set; }
        internal int StartIndex { get; set; }

        internal void ConsumeBytes(int n)
        {
            StartIndex += n;
            Count -= n;
        }
    }
}

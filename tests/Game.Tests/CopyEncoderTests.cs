/*
 * Encodes a short ASCII text with CopyEncoder into a 64-byte buffer and decodes the result with
 * the framework's DeflateStream, so the block is checked by a separate inflater rather than by the
 * encoder's own code.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using Unity.IO.Compression;
using Xunit;

public class CopyEncoderTests
{
    [Fact]
    public void StoredBlocksDecodeToTheInput()
    {
        byte[] lText = Encoding.ASCII.GetBytes("a stored deflate block");
        DeflateInput lInput = new DeflateInput() { Buffer = lText, Count = lText.Length };
        OutputBuffer lOutput = new OutputBuffer();
        byte[] lBlock = new byte[64];
        lOutput.UpdateBuffer(lBlock);

        new CopyEncoder().GetBlock(lInput, lOutput, true);

        Assert.Equal(0, lInput.Count);
        using (DeflateStream lInflate = new DeflateStream(new MemoryStream(lBlock, 0, lOutput.BytesWritten), System.IO.Compression.CompressionMode.Decompress))
        {
            Assert.Equal("a stored deflate block", new StreamReader(lInflate).ReadToEnd());
        }
    }
}

// Stand-in for the engine's textures: sizes and format only, no pixels are drawn.
namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5,
        RGB24 = 3,
        RGBAHalf = 17,
        RGBAFloat = 20,
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_Width = width;
            m_Height = height;
            this.format = format;
        }

        public TextureFormat format { get; private set; }

        internal void ReadImageSize(byte[] lData)
        {
            // A PNG file gives its width and height big-endian at bytes 16 to 23.
            if (lData.Length >= 24 && lData[1] == 'P' && lData[2] == 'N' && lData[3] == 'G')
            {
                m_Width = (lData[16] << 24) | (lData[17] << 16) | (lData[18] << 8) | lData[19];
                m_Height = (lData[20] << 24) | (lData[21] << 16) | (lData[22] << 8) | lData[23];
            }
        }
    }
}

// Stand-in for the engine's textures: sizes, format and the pixels a script sets or reads back;
// nothing is drawn, so render textures and screen reads stay blank.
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

        Color[] m_Pixels;

        public void SetPixels(Color[] colors)
        {
            if (colors.Length < m_Width * m_Height)
            {
                Debug.LogError("SetPixels: size of data to be filled was larger than the size of data");
                return;
            }
            m_Pixels = (Color[])colors.Clone();
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels == null || m_Width == 0 || m_Height == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            // Coordinates outside the texture are always clamped to the edge here, whereas Unity
            // clamps or repeats them according to the texture's wrap mode.
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }

        public bool Resize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = null;
            return true;
        }

        /// <summary>Nothing is rendered, so there is nothing to read from the screen.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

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

    public sealed class Cubemap : Texture
    {
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing, whereas Unity reuses
        /// released temporary textures that have matching settings.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height)
        {
            return new RenderTexture(width, height, 0);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        public bool Create()
        {
            return true;
        }

        public void DiscardContents()
        {
        }
    }
}

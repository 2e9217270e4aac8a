// Stand-in for the engine's 3D text and fonts: a TextMesh keeps its text and settings; no glyphs are made.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8,
    }

    public enum TextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    public sealed class Font : Object
    {
        /// <summary>Glyphs are not rasterised here, so there is nothing to prepare.</summary>
        public void RequestCharactersInTexture(string characters, int size)
        {
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "Hello World";
        public Color color { get; set; } = Color.white;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public float characterSize { get; set; } = 1f;
        public int fontSize { get; set; }
        public Font font { get; set; }
    }
}

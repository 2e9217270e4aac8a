using System;
using LORVIVIO;
using UnityEngine;
using LORVIVIO.MiniJSON;

// Data to draw the texture heavy elements of a tile
[Serializable]
public class TextureCompositeData
{
    [Serializable]
    public class Layer
    {
        public Vector2 UVOffset;
        public Vector2 UVScale;
        public Texture2D texture;
        public Material material;
    }

    // The layers of the composite, rendered in this order.
    public Layer[] layers;
}

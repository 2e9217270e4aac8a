/*
 * Holds editor-set layers, each with a texture path, UV offset, UV scale and material, and turns
 * them into a runtime TextureCompositeData whose textures are loaded through ResMan under a given
 * theme Context. A Layer builds one runtime layer in one of two ways: with its texture left null,
 * or with the texture loaded at once. The outer methods copy every layer in order, either all in
 * one call or one per frame inside a coroutine. FindFirstMissingTexture reports whether any path
 * would fail to resolve before loading. RunValidation checks that targetTexture exists, is
 * readable and uses a supported format.
 */
using System;
using System.Collections.Generic;
using LORVIVIO;
using UnityEngine;
using ResourceMan;
using AdvancedInspector;

// Data to create a TextureData
public class HugoTextureCompositeData : MonoBehaviour, ValidationUtility.IValidatable
{
	[Serializable]
	public class Layer
	{
		[ResManAsset(null, ".png")]
		public string texturePath;
		public Vector2 UVOffset;
		public Vector2 UVScale = Vector2.one;

		public Material material;

        /// <summary>
        /// Copies the offset, scale and material but leaves the texture null, so the caller must
        /// load and assign a texture before the layer is drawn.
        /// </summary>
        public TextureCompositeData.Layer CreateLoadLater()
        {
			TextureCompositeData.Layer data = new TextureCompositeData.Layer();
			data.UVOffset = UVOffset;
			data.UVScale = UVScale;
			data.material = material;
            data.texture = null;
            return data;
        }

		public TextureCompositeData.Layer CreateAndLoad( Context pThemeContext )
		{
			TextureCompositeData.Layer data = new TextureCompositeData.Layer();
			data.UVOffset = UVOffset;
			data.UVScale = UVScale;
			data.material = material;
			data.texture = ResMan.Instance.LoadObjectWithContext<Texture2D>( pThemeContext, texturePath );
			return data;
		}
	}

	public Texture2D targetTexture;
	
	public Layer[] layers = new Layer[0];
	public int targetWidth = 512;
	public int targetHeight = 512;

	/// <summary>
	/// Returns true with the path of the first layer, in array order, whose file ResMan does not
	/// find. With no layers, or with every file found, it returns false and a null path.
	/// </summary>
	public bool FindFirstMissingTexture( Context pThemeContext, out string pMissingTexturePath )
	{
		for ( int i = 0; i < layers.Length; i++ )
		{
			if ( ResMan.Instance.HasFile( pThemeContext, layers[i].texturePath ) == false )
			{
				pMissingTexturePath = layers[i].texturePath;
				return true;
			}
		}
		pMissingTexturePath = null;
		return false;
	}

	public TextureCompositeData CreateAndLoad( Context pThemeContext )
	{
		TextureCompositeData targetData = new TextureCompositeData();
		targetData.layers = new TextureCompositeData.Layer[layers.Length];
		for ( int i = 0; i < layers.Length; i++ )
		{
			targetData.layers[i] = layers[i].CreateAndLoad( pThemeContext );
		}
		return targetData;
	}

    // A coroutine that creates and loads the resources
    // Loads 1 resource per frame
    public System.Collections.IEnumerator CreateAndLoadCoroutine(Context pThemeContext, System.Action<TextureCompositeData> pOnDataReady)
    {
        TextureCompositeData targetData = new TextureCompositeData();
        targetData.layers = new TextureCompositeData.Layer[layers.Length];
        for(int i=0; i < layers.Length; ++i)
        {
            targetData.layers[i] = layers[i].CreateAndLoad( pThemeContext );
            yield return null;
        }
        // The callback runs once, after the last layer has loaded; with no layers it runs before
        // any yield.
        pOnDataReady(targetData);
    }

    public void RunValidation()
    {
        if(targetTexture == null)
        {
            throw new ValidationException("Expected a targetTexture to be set to put the composite.", gameObject);
        }
        try
        {
            // Reading a pixel throws UnityException when the texture is not readable, and that is
            // turned into a validation error naming the texture.
            targetTexture.GetPixel(0, 0);
        }
        catch(UnityException)
        {
            throw new ValidationException("Expected Target Texture to be set to 'Read/write' in texture's import settings", targetTexture);
        }
        switch(targetTexture.format)
        {
            case TextureFormat.ARGB32:
            case TextureFormat.RGB24:
            case TextureFormat.RGBAFloat:
            case TextureFormat.RGBAHalf:
                // Good
                break;
            default:
                throw new ValidationException("Unsupported texture format for targetTexture - needs to be ARGB32, RGB24, RGBAFloat or RGBAHalf", targetTexture);
        }
    }
}

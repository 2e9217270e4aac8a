/*
 * Draws the layers of a TextureCompositeData stacked in order on a unit quad (0..1 in x and y),
 * and bakes them into a texture. Each layer is drawn with a pooled copy of its material showing
 * its texture at its UV offset and scale, a little nearer the viewer than the layer before it.
 * Baking renders the stack with a temporary orthographic camera that looks straight at the quad
 * and sees only the given render layer, either into a RenderTexture or, through a temporary one,
 * into a readable Texture2D.
 */
using System.Collections;
using UnityEngine;

public static class TextureCompositor
{
	// how far towards the viewer the whole stack spreads when baking
	const float kBakeStackDepth = 0.5f;

	public static Mesh CreateQuadMesh()
	{
		Mesh mesh = new Mesh();
		mesh.name = "TextureCompositor Quad";
		mesh.vertices = new Vector3[] { new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0f, 1f, 0f), new Vector3(1f, 1f, 0f) };
		mesh.uv = new Vector2[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
		mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	/// <summary>
	/// Queue the layers for drawing on pRenderLayer: layer i sits at pDepthOffset - pStackDepth * i / count
	/// along the quad's z, so later layers cover earlier ones, and every layer is tinted to pAlpha.
	/// </summary>
	public static void DrawComposite(TextureCompositeData pData, Matrix4x4 pMatrix, MaterialPool pMaterialPool, Mesh pQuad, int pRenderLayer, float pStackDepth, float pDepthOffset, float pAlpha)
	{
		DrawComposite(pData, pMatrix, pMaterialPool, pQuad, pRenderLayer, pStackDepth, pDepthOffset, pAlpha, null);
	}

	static void DrawComposite(TextureCompositeData pData, Matrix4x4 pMatrix, MaterialPool pMaterialPool, Mesh pQuad, int pRenderLayer, float pStackDepth, float pDepthOffset, float pAlpha, Camera pCamera)
	{
		if (pData == null || pData.layers == null)
			return;

		int count = pData.layers.Length;
		for (int i = 0; i < count; i++)
		{
			TextureCompositeData.Layer layer = pData.layers[i];
			if (layer == null || layer.material == null)
				continue;

			Material material = pMaterialPool.GetNextAndCopyFrom(layer.material);
			if (material == null)
			{
				Debug.LogWarning("[TextureCompositor] Material pool exhausted after " + i + " of " + count + " layers");
				return;
			}

			material.mainTexture = layer.texture;
			material.mainTextureOffset = layer.UVOffset;
			material.mainTextureScale = layer.UVScale;
			Color tint = material.color;
			tint.a = pAlpha;
			material.color = tint;

			Matrix4x4 layerMatrix = pMatrix * Matrix4x4.TRS(new Vector3(0f, 0f, pDepthOffset - pStackDepth * i / count), Quaternion.identity, Vector3.one);
			Graphics.DrawMesh(pQuad, layerMatrix, material, pRenderLayer, pCamera, 0);
		}
	}

	/// <summary>
	/// Bake the composite into pTarget, rendered by a camera that sees only pRenderLayer.
	/// </summary>
	public static void RenderToTexture(TextureCompositeData pData, Mesh pQuad, int pRenderLayer, RenderTexture pTarget)
	{
		Camera camera = CreateBakeCamera(pRenderLayer);
		MaterialPool materialPool = new MaterialPool(pData.layers != null ? pData.layers.Length : 0);

		camera.targetTexture = pTarget;
		DrawComposite(pData, Matrix4x4.identity, materialPool, pQuad, pRenderLayer, kBakeStackDepth, 0f, 1f, camera);
		camera.Render();
		camera.targetTexture = null;

		materialPool.Dispose();
		DestroyUniversal(camera.gameObject);
	}

	/// <summary>
	/// Bake the composite into the readable pTarget at pWidth by pHeight; the read back happens a
	/// step after the render.
	/// </summary>
	public static IEnumerator RenderToTextureCoroutine(TextureCompositeData pData, Mesh pQuad, int pRenderLayer, int pWidth, int pHeight, Texture2D pTarget)
	{
		RenderTexture renderTexture = RenderTexture.GetTemporary(pWidth, pHeight);
		renderTexture.DiscardContents();
		RenderToTexture(pData, pQuad, pRenderLayer, renderTexture);

		yield return null;

		RenderTexture previous = RenderTexture.active;
		RenderTexture.active = renderTexture;
		pTarget.ReadPixels(new Rect(0f, 0f, pWidth, pHeight), 0, 0, false);
		pTarget.Apply();
		RenderTexture.active = previous;
		RenderTexture.ReleaseTemporary(renderTexture);
	}

	// Looks along +z at the unit quad, which exactly fills its view
	static Camera CreateBakeCamera(int pRenderLayer)
	{
		Camera camera = new GameObject("TextureCompositor Camera").AddComponent<Camera>();
		camera.enabled = false;
		camera.transform.position = new Vector3(0.5f, 0.5f, -1f);
		camera.transform.rotation = Quaternion.identity;
		camera.orthographic = true;
		camera.orthographicSize = 0.5f;
		camera.aspect = 1f;
		camera.nearClipPlane = 0.01f;
		camera.farClipPlane = 2f;
		camera.clearFlags = CameraClearFlags.SolidColor;
		camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
		camera.cullingMask = 1 << pRenderLayer;
		return camera;
	}

	static void DestroyUniversal(Object pTarget)
	{
		if (Application.isPlaying)
			Object.Destroy(pTarget);
		else
			Object.DestroyImmediate(pTarget);
	}
}

/*
 * Draws textures one at a time onto a quad in front of its own orthographic camera. That camera is
 * normally disabled and renders only when asked. It can also keep, for each texture, an inactive
 * SpriteRenderer whose material references it. Awake creates the quad, camera, material and root
 * object that every other method uses, so it must run before any presenting. Present draws all
 * given textures in one call. PresentCoroutine draws one per frame and reports progress. The
 * unload methods remove persistent renderers and call Resources.UnloadAsset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TexturePresenter : MonoBehaviour
{
	private Camera textureCamera;
	private Mesh textureQuad;
	private Material textureMaterial;
	[SerializeField]
	private int cameraDepth;
	[SerializeField]
	private LayerMask cameraLayer;
	/// <summary>
	/// Keyed by texture, so each one gets at most one hidden renderer; AddPersistentTexture skips
	/// duplicates.
	/// </summary>
	private Dictionary<Texture, SpriteRenderer> persistentTextures = new Dictionary<Texture, SpriteRenderer>();
	private Transform persistantTextureRoot;
	// The layer that the one-layer mask names (layer 0 for none)
	private int cameraLayerIndex { get { return (int)Mathf.Log(Mathf.Max(1, cameraLayer), 2); } }

	// Use this for initialization
	void Awake ()
	{
		textureQuad = CreateQuadMesh();	
		textureCamera = new GameObject("Texture Presenter Camera").AddComponent<Camera>();
		textureCamera.transform.parent = transform;
		textureCamera.depth = cameraDepth;
		// Left disabled so the camera renders only through the explicit Render calls in
		// PresentTextures.
		textureCamera.enabled = false;
		textureMaterial = new Material(Shader.Find("Diffuse"));
		persistantTextureRoot = new GameObject("Persistent Textures").transform;
		persistantTextureRoot.parent = transform;
	}
	
	public IEnumerator PresentCoroutine(IEnumerable<Texture> pTextures, bool pPersistentTextures, System.Action<float> pOnProgress = null)
	{
		// The first pass only counts, for progress; the second enumeration needs a sequence that
		// can be walked twice.
		var pTextEnumerator = pTextures.GetEnumerator();
		var total = 0;
		while(pTextEnumerator.MoveNext())
		{
			total = total + 1;
		}
		pTextEnumerator = pTextures.GetEnumerator();
		// One reused single-element array makes each PresentTextures call draw exactly one
		// texture.
		var pTextureArray = new Texture[1];
		var pos = 0;
		while(pTextEnumerator.MoveNext())
		{
			pTextureArray[0] = pTextEnumerator.Current;
			textureCamera.enabled = true;
			
			if(pPersistentTextures)
				AddPersistentTexture(pTextEnumerator.Current);
			
			PresentTextures(pTextureArray, textureQuad, textureMaterial, textureCamera, cameraLayerIndex);
			textureCamera.enabled = false;
			// Progress is reported before incrementing, so 4 textures report 0, 0.25, 0.5 and
			// 0.75, never 1.
			if(pOnProgress != null) pOnProgress( (float)pos/(float)total );
			pos++;
			yield return null;
		}
	}
	
	public void Present(IEnumerable<Texture> pTextures, bool pPersistentTextures)
	{
		if(pPersistentTextures)
		{
			var pTextEnumerator = pTextures.GetEnumerator();
			while(pTextEnumerator.MoveNext())
			{
				AddPersistentTexture(pTextEnumerator.Current);
			}
		}
		
		
		PresentTextures(pTextures, textureQuad, textureMaterial, textureCamera, cameraLayerIndex);
	}
	
	public void UnloadTextures(IEnumerable<Texture> pTextures)
	{
		var pTextEnumerator = pTextures.GetEnumerator();
		while(pTextEnumerator.MoveNext())
		{
			UnloadTexture(pTextEnumerator.Current);
		}
	}
	
	public void UnloadTexture(Texture pTexture)
	{
		RemovePersistentTexture(pTexture);
		// The renderer is removed first so the hidden material no longer references the texture
		// being unloaded.
		Resources.UnloadAsset(pTexture);
	}
	
	[ContextMenu("Unload All Persistent Textures")]
	public void UnloadAllPersistentTextures()
	{
		// Keys are copied because UnloadTexture removes dictionary entries, and changing a
		// Dictionary while enumerating it throws.
		var keys = new List<Texture>(persistentTextures.Keys);
		for(int i=0; i<keys.Count; i++)
		{
			UnloadTexture(keys[i]);
		}
	}
	
	public void AddPersistentTexture(Texture pTexture)
	{
		if(persistentTextures.ContainsKey(pTexture))return;
		var persistentRenderer = new GameObject(pTexture.name).AddComponent<SpriteRenderer>();
		// Inactive, so it is never rendered while its material keeps a reference to the texture.
		persistentRenderer.gameObject.SetActive(false);
		persistentRenderer.transform.parent = persistantTextureRoot;
		persistentRenderer.material = new Material(Shader.Find("Diffuse"));
		persistentRenderer.sharedMaterial.mainTexture = pTexture;
		persistentTextures.Add(pTexture, persistentRenderer);
	}
	
	public void RemovePersistentTexture(Texture pTexture)
	{
		SpriteRenderer persistentRenderer;
		if(persistentTextures.TryGetValue(pTexture, out persistentRenderer))
		{
			// Destroys the material made in AddPersistentTexture along with its GameObject.
			GameObject.Destroy(persistentRenderer.sharedMaterial);
			GameObject.Destroy(persistentRenderer.gameObject);
			persistentTextures.Remove(pTexture);
		}
	}
  
	
	public static void PresentTextures(IEnumerable<Texture> pTextures, Mesh pQuad, Material pMaterial, Camera pCamera, int pCameraLayer = 0 )
	{
		pCamera.clearFlags = CameraClearFlags.SolidColor;
		pCamera.backgroundColor = new Color(0,1,0);
		// Culls to the single presenter layer; the OR below sets the same bit for layers 0..31.
		pCamera.cullingMask = (1 << pCameraLayer);
		pCamera.orthographic = true;
		pCamera.cullingMask |= (1 << (pCameraLayer&31) );
		pCamera.depthTextureMode = DepthTextureMode.None;

		var textEnumerator = pTextures.GetEnumerator();
		while(textEnumerator.MoveNext())
		{
			pMaterial.SetTexture("_MainTex", textEnumerator.Current);
			// The quad sits midway between the near and far planes and is scaled to twice
			// orthographicSize, the full view height: size 5 gives a 10-unit quad.
			var trans = Matrix4x4.TRS(new Vector3(0,0, Mathf.Lerp(pCamera.nearClipPlane, pCamera.farClipPlane, 0.5f)), Quaternion.identity, Vector3.one*pCamera.orthographicSize*2);
			// The quad is queued on the presenter layer in camera space, then Render draws the
			// view against the green clear colour.
			Graphics.DrawMesh(pQuad, pCamera.transform.localToWorldMatrix * trans, pMaterial, pCameraLayer);
			pCamera.Render();
		}
	}
	
	public static Mesh CreateQuadMesh()
	{
        // Create the mesh
        Mesh m = new Mesh();

        // Vertices span -0.5..0.5, a unit quad centred on its origin, and the UVs map the texture
        // corner to corner.
        Vector3[] vertices = new Vector3[] {
             new Vector3(0.5f, 0.5f, 0),
             new Vector3(0.5f, -0.5f, 0),
             new Vector3(-0.5f, 0.5f, 0),
             new Vector3(-0.5f, -0.5f, 0)};


        Vector2[] uvs = new Vector2[] {
             new Vector2(1, 1),
             new Vector2(1, 0),
             new Vector2(0, 1),
             new Vector2(0, 0)};

        // Two triangles share vertices 1 and 2 to cover the quad.
        int[] triangles = new int[] {0, 1, 2, 2, 1, 3};

        m.vertices = vertices;
        m.uv = uvs;
        m.triangles = triangles;

        return m;
	}
}

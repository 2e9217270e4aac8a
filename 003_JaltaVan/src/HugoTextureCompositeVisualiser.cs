/*
 * Draws the HugoTextureCompositeData on the same GameObject as a quad in the scene while in the
 * editor, and on demand composites it into its targetTexture or into targetRenderTexture. Each
 * edit-mode Update returns every pooled material, reloads the composite through
 * visualiseThemeContext and draws it with the object's transform. When autoUpdateTexture is set,
 * that Update also rewrites the target texture. The quad mesh and material pool are created lazily
 * on first use and destroyed in OnDestroy.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;
using ResourceMan;
using AdvancedInspector;

// Visualise a HugoTextureCompositeData
[ExecuteInEditMode]
[RequireComponent( typeof( HugoTextureCompositeData ) )]
public class HugoTextureCompositeVisualiser : MonoBehaviour
{
    /// <summary>
    /// The material pool holds this many materials; once all of them are taken within a frame,
    /// MaterialPool.GetNext returns null.
    /// </summary>
    private const int kMaxLayers = 20;

    [SerializeField]
    Context visualiseThemeContext;

    HugoTextureCompositeData _visualiseData;
    public HugoTextureCompositeData visualiseData
    {
        get
        {
            if ( _visualiseData == null )
            {
                _visualiseData = GetComponent<HugoTextureCompositeData>();
            }
            return _visualiseData;
        }
    }
    [SerializeField]
    bool autoUpdateTexture;

    Mesh _quad;
    Mesh quad
    {
        get
        {
            if ( _quad == null )
            {
                _quad = TextureCompositor.CreateQuadMesh();
            }
            return _quad;
        }
    }

    [SerializeField]
    int cameraLayer = 31;
    private MaterialPool _materialPool;
    private MaterialPool materialPool
    {
        get
        {
            if ( _materialPool == null )
            {
                _materialPool = new MaterialPool( kMaxLayers );
            }

            return _materialPool;
        }
    }

    [HideInInspector]
    public RenderTexture targetRenderTexture;

    public void OnDestroy()
    {
        if ( _quad )
        {
            if ( Application.isPlaying )
            {
                // Destroy is used in play mode and DestroyImmediate in the editor, where Unity
                // does not allow the deferred Destroy.
                Destroy( _quad );
            }
            else
            {
                DestroyImmediate( _quad );
            }
        }

        if ( _materialPool != null )
        {
            _materialPool.Dispose();
            _materialPool = null;
        }
    }

    // Render the HugoTextureData within into the target texture
    private void Update()
    {
        // Runs first so the materials handed out last frame are reused; in play mode this is all
        // Update does.
        materialPool.ReturnAllMaterialsToPool();

        if ( !Application.isPlaying )
        {
            TextureCompositor.DrawComposite( visualiseData.CreateAndLoad( visualiseThemeContext ), transform.localToWorldMatrix, materialPool, quad, 0, 0.5f, 0f, 1f );

            if ( autoUpdateTexture )
            {
                RenderToTexture();
            }
        }
    }

    [ContextMenu( "Composite into target texture" )]
    public void RenderToTexture()
    {
        // blocking load
        var composite = TextureCompositor.RenderToTextureCoroutine( visualiseData.CreateAndLoad( visualiseThemeContext ), quad, cameraLayer, visualiseData.targetWidth, visualiseData.targetHeight, visualiseData.targetTexture );
        // Steps the coroutine to its end in a single call without waiting between yields, so all
        // of its work is done before this method returns.
        while ( composite.MoveNext() )
        {
        }
    }

    [ContextMenu( "Render to Render Texture" )]
    public void RenderToRenderTexture()
    {
        TextureCompositor.RenderToTexture( visualiseData.CreateAndLoad( visualiseThemeContext ), quad, cameraLayer, targetRenderTexture );
    }

    private void OnDrawGizmos()
    {
        DrawGizmos( false );
    }

    private void OnDrawGizmosSelected()
    {
        DrawGizmos( true );
    }

    private void DrawGizmos( bool pSelected )
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = pSelected ? new Color( 1f, 1f, 1f, 0.3f ) : new Color( 1f, 1f, 1f, 0.1f );
        // Outlines the unit cube from the local origin to (1,1,1), and below it the unit square at
        // z = 0; both are drawn brighter when the object is selected.
        Gizmos.DrawWireCube( new Vector3( 0.5f, 0.5f, 0.5f ), Vector3.one );
        Gizmos.color = pSelected ? Color.white : new Color( 1f, 1f, 1, 0.3f );
        Gizmos.DrawWireCube( new Vector3( 0.5f, 0.5f, 0f ), new Vector3( 1f, 1f, 0f ) );
    }
}

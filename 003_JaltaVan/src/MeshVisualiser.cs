/*
 * Gathers the meshes under a GameObject, each with a matrix relative to a given space, so they can
 * be drawn later with Graphics.DrawMesh or as gizmo boxes without instantiating the object.
 * BuildGameObject fills the list, the draw methods replay it under a supplied localToWorld matrix,
 * and DestroyMeshes frees the meshes this class baked and empties the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeshVisualiser {
	public struct Model {
		public Mesh mesh;
		public Matrix4x4 matrix;
		public List<Material> materials;
		public bool destroyMesh;
	}
	
	List<Model> models = new List<Model>();
	
	public int modelCount {
		get { return models.Count; }
	}
	
	public void AddModel(Model m) {
		models.Add(m);
	}

    /// <summary>
    /// Plain renderers contribute their shared mesh, which this class does not own. Skinned
    /// renderers are baked into new meshes marked for destruction. Each enabled ProxyPrefab on an
    /// active object recurses into its prefab. Disabled renderers are skipped, but renderers on
    /// inactive objects are still collected.
    /// </summary>
    public void BuildGameObject(GameObject source, Matrix4x4 worldToLocalMatrix) {
		foreach(MeshRenderer meshRenderer in source.GetComponentsInChildren( typeof(MeshRenderer), true )) {
			if (!meshRenderer.enabled) continue;
			
			var meshFilter = meshRenderer.GetComponent<MeshFilter>();
			if (meshFilter != null)
			{
				var mesh = meshFilter.sharedMesh;

				if (mesh != null)
				{
					models.Add(new Model()
					{
						mesh = mesh, matrix = worldToLocalMatrix * meshRenderer.transform.localToWorldMatrix,
						materials = new List<Material>(meshRenderer.sharedMaterials), destroyMesh = false
					});
				}
				else
				{
					Debug.LogWarning("[TrackBuilder] Mesh Filter is missing mesh in ProxyPrefab's prefab:" + meshRenderer.name +
					                 " in sourceObj:" + source, meshRenderer.gameObject);
				}
			}
		}
		
		foreach(SkinnedMeshRenderer meshRenderer in source.GetComponentsInChildren( typeof(SkinnedMeshRenderer), true )) {
			if (!meshRenderer.enabled) continue;
			
			var mesh = new Mesh();
			meshRenderer.BakeMesh( mesh );
            mesh.name = "BakedSkinMeshRenderer:" + source.name;
            models.Add(new Model() { 
				mesh = mesh, matrix = worldToLocalMatrix * meshRenderer.transform.localToWorldMatrix,
				materials = new List<Material>( meshRenderer.sharedMaterials ), destroyMesh = true 
			});
			
		}
		
		foreach(ProxyPrefab proxyPrefab in source.GetComponentsInChildren( typeof(ProxyPrefab), true )) {
			// The prefab root's own world transform is undone and the proxy's transform applied,
			// so the prefab's contents appear where the proxy sits.
			if (proxyPrefab.enabled && proxyPrefab.prefab && proxyPrefab.gameObject.activeSelf)
				BuildGameObject( proxyPrefab.prefab, worldToLocalMatrix * proxyPrefab.transform.localToWorldMatrix * proxyPrefab.prefab.transform.worldToLocalMatrix ); // recursive!
		}
	}

	/// <summary>
	/// Frees only meshes marked destroyMesh, then clears the list; shared meshes taken from
	/// MeshFilters are left alone.
	/// </summary>
	public void DestroyMeshes() {
		foreach(Model m in models) {
			if (m.destroyMesh)
				Object.DestroyImmediate( m.mesh );
		}
		models.Clear();
	}
	
	public void DrawMeshes(Matrix4x4 localToWorldMatrix) {
		foreach(Model m in models) {
			for(var subMesh=0; subMesh < m.mesh.subMeshCount; subMesh++) {
                // Submesh i uses material i; submeshes beyond the material list are drawn with a
                // null material.
                Graphics.DrawMesh(m.mesh, localToWorldMatrix * m.matrix,
                                      subMesh < m.materials.Count ? m.materials[subMesh] : null, 0, null, subMesh );
            }
		}		
	}

    public void DrawGizmos(Color col, Matrix4x4 localToWorldMatrix) {
        Gizmos.color = col;
        foreach (Model m in models) {
            Gizmos.matrix = localToWorldMatrix * m.matrix;
            Gizmos.DrawCube(m.mesh.bounds.center, m.mesh.bounds.size);
        }
        // Resets the gizmo matrix so that later gizmo calls are not drawn in the last model's
        // space.
        Gizmos.matrix = Matrix4x4.identity;
    }

    /// <summary>
    /// Same as the overload above, but keeps the current Gizmos colour.
    /// </summary>
    public void DrawGizmos(Matrix4x4 localToWorldMatrix) {
        foreach (Model m in models) {
            Gizmos.matrix = localToWorldMatrix * m.matrix;
            Gizmos.DrawCube(m.mesh.bounds.center, m.mesh.bounds.size);
        }
        Gizmos.matrix = Matrix4x4.identity;
    }
	
}

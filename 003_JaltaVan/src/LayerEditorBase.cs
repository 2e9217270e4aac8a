/*
 * Editor-side helpers for track layers: a gizmo component that buckets points into cubes and
 * colours each cube by how many points it holds, plus property attributes and a serializable
 * model/collision path pair for tagging fields. SetPositions must run before the gizmos show
 * anything, since it replaces all buckets and the largest bucket size that Draw scales colours
 * against.
 */
using System.Collections.Generic;
using UnityEngine;

#region Layer Metric Visualiser
public class TrackLayerMetricVisualiser : MonoBehaviour {

    [System.Serializable]
    struct Entry {
        public Vector3 position;
    }

    [System.Serializable]
    struct Voxel {
        public Vector3 position;
        public List<Entry> entries;
    }

    int maxEntry = 0;
    float voxelDimensions = 0;
    public Color voxelColorHot = Color.red;
    public Color voxelColorCold = Color.yellow;
    public float alpha = 0.5f;

    [SerializeField]
    List<Entry> allEntries = new List<Entry>();
    [SerializeField] List<Voxel> voxels = new List<Voxel>();

    /// <summary>
    /// Buckets each position by dividing by pDimension and rounding each axis. With dimension 2,
    /// (3.1, 0, -0.9) becomes (1.55, 0, -0.45) and then voxel (2, 0, 0), drawn as a cube of size 2
    /// centred on (4, 0, 0). Mathf.Round sends .5 to the even neighbour, so 2.5 rounds to 2.
    /// </summary>
    public void SetPositions(List<Vector3> pPositions, float pDimension) {
        voxels.Clear();
        allEntries.Clear();
        maxEntry = 0;
        voxelDimensions = pDimension;
        for (int i = 0; i < pPositions.Count; i++) {
            Vector3 voxelPosition = pPositions[i] / pDimension;
            voxelPosition = new Vector3(Mathf.Round(voxelPosition.x), Mathf.Round(voxelPosition.y), Mathf.Round(voxelPosition.z));
            Voxel voxel = GetOrCreateDataPoint(voxelPosition);
            Entry entry = new Entry { position = pPositions[i] };
            // Voxel is a struct, but its entries list is a reference shared with the copy stored
            // in voxels, so adding here updates the stored voxel.
            voxel.entries.Add(entry);
            maxEntry = Mathf.Max(maxEntry, voxel.entries.Count);
            allEntries.Add(entry);
        }
    }

    /// <summary>
    /// Linear search by rounded position that appends an empty voxel when none matches, so each
    /// lookup costs time in proportion to the voxels made so far.
    /// </summary>
    Voxel GetOrCreateDataPoint(Vector3 pVoxelPosition) {
        for (int i = 0; i < voxels.Count; i++) {
            if (voxels[i].position == pVoxelPosition) {
                return voxels[i];
            }
        }
        Voxel res = new Voxel {
            position = pVoxelPosition,
            entries = new List<Entry>()
        };
        voxels.Add(res);

        return res;
    }

    void Draw() {
        Gizmos.matrix = transform.localToWorldMatrix;
        for (int i = 0; i < voxels.Count; i++) {
            Voxel v = voxels[i];
            if (v.entries.Count == 0) {
                continue;
            }
            // Colours run from cold for a single point towards hot; with maxEntry 4, the fullest
            // bucket gets t = 0.75, so the pure hot colour is never reached.
            Color col = Color.Lerp(voxelColorCold, voxelColorHot, ((v.entries.Count - 1.0f) / (maxEntry)));
            col = new Color(col.r, col.g, col.b, alpha);
            Gizmos.color = col;
            // Positions are in this object's local space, because Gizmos.matrix was set to its
            // transform.
            Gizmos.DrawCube(v.position * voxelDimensions, Vector3.one * voxelDimensions);
        }
    }

    public void OnDrawGizmos() {
        Draw();
    }

    public void OnDrawGizmosSelected() {
        Draw();
    }
}
#endregion

#region TrackLayerCheck
public class TrackLayerSplinePopup : PropertyAttribute {

    public TrackLayerSplinePopup(bool onlyLaneSplines = false) {
        this.onlyLaneSplines = onlyLaneSplines;
    }

    public bool onlyLaneSplines { get; private set; }
}

[System.Serializable]
public class ModelCollisionPaths {
    public string model;            // bundle-relative library resource path
    public string collision;        // bundle-relative library resource path
}

public class ModelCollisionPathsAttrib : PropertyAttribute {

    /// <summary>
    /// Builds model and collision asset descriptors that share the prefix and theme filters and
    /// differ only in suffix.
    /// </summary>
    public ModelCollisionPathsAttrib(
        bool keepCollisionInSync = true,
        string prefix = null, string modelSuffix = ".model.prefab", string collisionSuffix = ".collision.prefab",
        string[] includeThemes = null,
        string[] excludeThemes = null)
    {
        this.keepCollisionInSync = keepCollisionInSync;
        
        this.modelAttrib = new ResourceMan.ResManAsset(prefix, modelSuffix, null, includeThemes, excludeThemes);
        this.collisionAttrib = new ResourceMan.ResManAsset(prefix, collisionSuffix, null, includeThemes, excludeThemes);
    }
    
    public ResourceMan.ResManAsset modelAttrib { get; private set; }

    public ResourceMan.ResManAsset collisionAttrib { get; private set; }

    public bool keepCollisionInSync { get; private set; }
}

/// <summary>
/// Marker attribute with no data.
/// </summary>
public class TrackLayerConfigAttribute : PropertyAttribute {}
#endregion TrackLayerCheck

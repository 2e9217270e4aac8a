/*
 * Holds the track set and the layer-matrix asset paths that BossTrackController gives its
 * TrackBuilder as data. RunValidation walks the track set's entries in order and throws a
 * ValidationException at the first entry whose prefab path is null or empty, naming the set and
 * the entry index.
 */
using UnityEngine;

public class TrackBuilderData : MonoBehaviour, ValidationUtility.IValidatable
{
    public TrackSet trackSet;

    [ResourceMan.ResManAsset(null, ".layermatrix.prefab", null, null, null)]
    public string laneitemMatrixPath;
    [ResourceMan.ResManAsset(null, ".layermatrix.prefab", null, null, null)]
    public string boostLayerMatrixPath;
    [ResourceMan.ResManAsset(null, ".layermatrix.prefab", null, null, null)]
    public string baseMeshMatrixPath;
    [ResourceMan.ResManAsset(null, ".layermatrix.prefab", null, null, null)]
    public string decorationMatrixPath;

    public int trackNodesAhead = 2;
    public int trackNodesBehind = 1;

    public void RunValidation()
    {
        for (int i = 0; i < trackSet.entries.Count; i++)
        {
            if (string.IsNullOrEmpty(trackSet.entries[i].trackPrefabPath))
            {
                throw new ValidationException("Empty Track Prefab in set:" + trackSet.name + " entry:" + i, trackSet.gameObject, null);
            }
        }
    }
}

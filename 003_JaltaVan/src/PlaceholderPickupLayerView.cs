/*
 * Previews a placeholder pickup, which has no model or collision prefab of its own and instead
 * shows each candidate pickup model stacked vertically. The display name lists each valid model's
 * file name. The static stack builder is also used by JumpPathLayerView for its placeholder
 * points.
 */
using ResourceMan;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlaceholderPickupLayerView : TrackObjectLayerView
{
    protected override void Awake()
    {
        base.Awake();
    }

    public PlaceholderPickupData data
    {
        get
        {
            return (PlaceholderPickupData)base.data;
        }
    }

    public override void Update()
    {
        base.Update();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }

    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
    }

    protected override string GetTrackObjectTypeName()
    {
        return "Placeholder";
    }

    public override Type GetExpectedModelType()
    {
        // Do not use a model as placeholders themselves are placeholders for pickups
        return null;
    }

    /// <summary>
    /// Null here as well, so neither a model nor a collision prefab is expected.
    /// </summary>
    public override Type GetExpectedCollisionType()
    {
        return null;
    }

    /// <summary>
    /// Strips the folder and extension from each path, so "Pickups/Coin.prefab" becomes "Coin".
    /// Empty entries still add a trailing space.
    /// </summary>
    public override void RefreshName()
    {
        if (data != null)
        {
            string niceAssetName;
            niceAssetName = GetLayerPrefixName() + " ";

            for (int i = 0; i < data.validPickupModels.Count; i++)
            {
                string path = data.validPickupModels[i];

                if (!string.IsNullOrEmpty(path))
                {
                    if (path.LastIndexOf('/') != -1)
                    {
                        path = path.Substring(path.LastIndexOf('/') + 1);
                    }

                    if (path.LastIndexOf('.') != -1)
                    {
                        path = path.Substring(0, path.LastIndexOf('.'));
                    }
                }

                niceAssetName = niceAssetName + path + " ";
            }

            name = niceAssetName;
        }
    }


    public override void BuildVisualisation()
    {
        // Nothing is built without a parent or at least one valid model. The fallback is listed
        // first, so it takes the bottom slot even when empty.
        if( parent != null
            && data.validPickupModels != null
            && data.validPickupModels.Count > 0
            )
        {
            List<string> paths = new List<string>();
            paths.Add( data.fallbackPickupModel );
            paths.AddRange( data.validPickupModels );

            BuildPlaceholderPickupMeshVisualiser(visualiser, parent, paths);
        }
    }

    /// <summary>
    /// A null visualiser makes this a no-op. Each path gets a slot at height i; empty paths, failed
    /// loads and models without a MeshFilter are skipped but still use up their slot.
    /// </summary>
    public static void BuildPlaceholderPickupMeshVisualiser(MeshVisualiser visualiser, TrackLayer parentLayer, List<string> visPaths)
    {
        if (visualiser == null)
            return;

        for (int i = 0; i < visPaths.Count; i++)
        {
            string path = visPaths[i];

            if (!string.IsNullOrEmpty(path))
            {
                GameObject model = parentLayer.LoadThemedPrefab<GameObject>(path);

                if (model != null && model.GetComponentsInChildren<MeshFilter>(true).Length > 0)
                {
                    // The upward offset is applied after moving into the prefab root's local
                    // space, so with three paths the models sit at heights 0, 1 and 2.
                    visualiser.BuildGameObject(model, Matrix4x4.TRS(new Vector3(0, i * 1, 0), Quaternion.identity, Vector3.one) * model.transform.worldToLocalMatrix);
                }
            }
        }
    }
}

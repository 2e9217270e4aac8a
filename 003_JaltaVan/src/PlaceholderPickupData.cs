/*
 * Stands in for a pickup whose model is picked from a list of candidates, with a fallback model.
 * For pooling it reserves one instance of each candidate and of the fallback, whatever the view
 * distance, and mirroring replaces every path with its mirrored form.
 */
using System.Collections.Generic;

using UnityEngine;

// This is a placeholder object used for levelling.
public class PlaceholderPickupData : TrackObjectData {
    [ResourceMan.ResManAsset("Prefabs/Models/Pickups/", ".prefab", null)]
    public string fallbackPickupModel;

    [ResourceMan.ResManAsset("Prefabs/Models/Pickups/", ".prefab", null)]
    public List<string> validPickupModels = new List<string>();

    public float pickupSelectionRange = 60.0f;

    public override bool visibleDuringBoost { get { return false; } }

    public override bool destroyOnBoostEnd { get { return false; } }

    public override void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance) {
        // Each listed path adds 1, so a path listed twice is counted twice; every path, the
        // fallback included, must be non-null because Dictionary.ContainsKey throws on a null key.
        for (int i = 0; i < validPickupModels.Count; ++i) {
            if (pAssetCounts.ContainsKey(validPickupModels[i])) {
                pAssetCounts[validPickupModels[i]]++;
            }
            else {
                pAssetCounts.Add(validPickupModels[i], 1);
            }
        }

        // Fallback
        if (pAssetCounts.ContainsKey(fallbackPickupModel)) {
            pAssetCounts[fallbackPickupModel]++;
        }
        else {
            pAssetCounts.Add(fallbackPickupModel, 1);
        }
    }

    public override void MirrorAboutSpline() {
        base.MirrorAboutSpline();
        for (int i = 0; i < validPickupModels.Count; ++i) {
            string mirroredPath;
            // The out value replaces the entry whatever the Try call returns.
            TrackSystemHelper.TryMirrorAssetPath(validPickupModels[i], out mirroredPath);
            validPickupModels[i] = mirroredPath;
        }
        TrackSystemHelper.TryMirrorAssetPath(fallbackPickupModel, out fallbackPickupModel);
    }
}

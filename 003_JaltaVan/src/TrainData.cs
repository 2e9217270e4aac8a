/*
 * Describes a train of carriages walking a lane; each carriage has its own model, collision and a
 * row of pickups placed between two fractions of its length. Pooling adds three instances of each
 * carriage's model, collision and pickups to the base lane walker's requests, and asks for one
 * more instance of the view type that the factory picks for this data. Pooling, mirroring and
 * validation all walk the same carriage array, which may be null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrainData : LaneWalkerData {
    [Serializable]
    public class Carriage {
        [ResourceMan.ResManAsset(null, ".model.prefab", null)]
        public string carriageModel;

        [ResourceMan.ResManAsset(null, ".collision.prefab", null)]
        public string carriageCollision;

        [ResourceMan.ResManAsset("Prefabs/Models/Pickups/", ".prefab", null)]
        public string pickupModel;
        public float pickupOffsetY;

        [Range(0.0f, 1.0f)]
        public float pickupStartTf = 0.3f;

        [Range(0.0f, 1.0f)]
        public float pickupEndTf = 0.9f;
        public int pickupCount = 2;

        /// <summary>
        /// With pickupCount 2, start 0.3, end 0.9 and length 10, the span is 6, so the pickups sit
        /// at 3 and 9; a single pickup sits mid-span at 6.
        /// </summary>
        public float GetPickupOffsetZ(int pPickup, float pCarriagePickupLength) {
            float pickupInterpolant;
            if (pickupCount == 1) {
                pickupInterpolant = 0.5f;
            }
            else {
                pickupInterpolant = pPickup / (float)(pickupCount - 1);
            }
            float pickupSpan = (pickupEndTf - pickupStartTf) * pCarriagePickupLength;


            float pickupZFromCarriageStart = pickupInterpolant * pickupSpan + pickupStartTf * pCarriagePickupLength;
            return pickupZFromCarriageStart;
        }

        public Vector3 GetPickupOffset(int pPickup, float pCarriagePickupLength, float pGlobalOffsetY) {
            // X is always 0, so pickups stay centred on the carriage, and the caller's global
            // height is added to the carriage's own.
            return new Vector3(0.0f, pickupOffsetY + pGlobalOffsetY,
                               GetPickupOffsetZ(pPickup, pCarriagePickupLength));
        }
    }

    public Carriage[] carriageData;

    public const int kTrainObjectRequirementMultiplier = 2;

    public float kMaxCarriageLength = 10.0f;


    public override void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance) {
        // The base call comes first, so the lane walker's own assets are counted too.
        base.AddAssetPoolRequirements(ref pAssetCounts, pMaxViewableDistance);

        if (carriageData == null) {
            Debug.LogWarning("OLd carriage data needs converting");
            return;
        }

        for (int ii = 0; ii < carriageData.Length; ii++) {
            var carriage = carriageData[ii];

            // carriageModel is counted with no emptiness check; it is RunValidation that requires
            // it to be set.
            if (pAssetCounts.ContainsKey(carriage.carriageModel)) {
                // A fixed 3 per carriage, whatever the view distance; pickups scale with
                // pickupCount, so 2 pickups ask for 6.
                pAssetCounts[carriage.carriageModel] += 3;
            }
            else {
                pAssetCounts.Add(carriage.carriageModel, 3);
            }

            if (!String.IsNullOrEmpty(carriage.carriageCollision)) {
                if (pAssetCounts.ContainsKey(carriage.carriageCollision)) {
                    pAssetCounts[carriage.carriageCollision] += 3;
                }
                else {
                    pAssetCounts.Add(carriage.carriageCollision, 3);
                }
            }

            if (!String.IsNullOrEmpty(carriage.pickupModel)) {
                if (pAssetCounts.ContainsKey(carriage.pickupModel)) {
                    pAssetCounts[carriage.pickupModel] += carriage.pickupCount * 3;
                }
                else {
                    pAssetCounts.Add(carriage.pickupModel, carriage.pickupCount * 3);
                }
            }
        }
    }

    public override void AddObjectTypeRequirements(ref Dictionary<Type, int> pObjectCounts) {
        base.AddObjectTypeRequirements(ref pObjectCounts);

        // Each train adds one instance of the view type that the factory singleton picks for it.
        var viewType = TrackObjectTrackViewFactory.Instance.ViewTypeForData(this);

        if (pObjectCounts.ContainsKey(viewType)) {
            ++pObjectCounts[viewType];
        }
        else {
            pObjectCounts.Add(viewType, 1);
        }
    }


    /// <summary>
    /// Null entries are skipped, and an empty array gives 0.
    /// </summary>
    public static float GetTotalTrainLength(TrainCarriageCollision[] pCarriages) {
        float length = 0.0f;

        for (int ii = 0; ii < pCarriages.Length; ii++) {
            if (pCarriages[ii] == null) {
                continue;
            }
            length += pCarriages[ii].carriageLength;
        }

        return length;
    }

    #region Train settings

    /// <summary>
    /// Returns 1 if this train is arriving towards the camera, -1 if it is moving away.
    /// </summary>
    public float direction { get { return speedFactor > 0 ? 1.0f : -1.0f; } }

    #endregion

    #region piped path

    public override void MirrorAboutSpline() {
        base.MirrorAboutSpline();
        if (carriageData == null) {
            return;
        }
        // Carriage is a class, so writing fields through the foreach variable updates the array's
        // elements.
        foreach (var carriage in carriageData) {
            TrackSystemHelper.TryMirrorAssetPath(carriage.carriageModel, out carriage.carriageModel);
            TrackSystemHelper.TryMirrorAssetPath(carriage.carriageCollision,
                                                 out carriage.carriageCollision);
            TrackSystemHelper.TryMirrorAssetPath(carriage.pickupModel, out carriage.pickupModel);
        }
    }

    #endregion

    /// <summary>
    /// Throws at the first carriage that lacks a model or collision and names its index; the pickup
    /// model stays optional, and a null array passes.
    /// </summary>
    public override void RunValidation() {
        base.RunValidation();
        if (carriageData != null) {
            for (int ii = 0; ii < carriageData.Length; ++ii) {
                if (String.IsNullOrEmpty(carriageData[ii].carriageModel)) {
                    throw new ValidationException("Train carriage " + ii + " has not had a model set", this, null);
                }
                if (String.IsNullOrEmpty(carriageData[ii].carriageCollision)) {
                    throw new ValidationException("Train carriage " + ii + " has not had collision set", this, null);
                }
            }
        }
    }
}

/*
 * Shows a train of carriages running along the track splines, each carriage built from a themed
 * model asset and a collision asset. TakeModels takes both assets for every carriage, wires the
 * collision's break and smash events and can add pickups on top; ReturnModels undoes all of this.
 * UpdateModelPosition walks the spline backwards from the reference point, placing two trucks per
 * carriage and the carriage meshes midway between them. While the train is Appearing,
 * UpdateAssetsInRange switches hidden carriages back on a few per call. A break hides every
 * carriage, while a smash runs a coroutine that destroys them one by one with effects and coins.
 */
using UnityEngine;
using System.Collections;

public class TrainTrackView : LaneWalkerTrackViewBase
{
    /// <summary>
    /// Volume passed with each carriage's smash sound in Smash.
    /// </summary>
    public const float kSmashSFXVolume = 1;

    ////////////////////

    public const int kMaxCarriages = 20;

    ////////////////////

    private const int kMaxCarriagesActivatedPerFrame = 1;
    /// <summary>
    /// Parallel lists: index k of pickups is the component of the asset held by token k. TakeModels
    /// fills both, and ReturnModels empties them together.
    /// </summary>
    System.Collections.Generic.List<AssetToken> pickupModelTokens = new System.Collections.Generic.List<AssetToken>(200);
    System.Collections.Generic.List<PickupBase> pickups = new System.Collections.Generic.List<PickupBase>(200);

    /// <summary>
    /// Counts carriages switched on in the current UpdateAssetsInRange call; that method resets it
    /// and SetModelsActive shares it. The limit is checked after activating, so starting from zero
    /// a call activates up to kMaxCarriagesActivatedPerFrame + 1 carriages, which is two with the
    /// limit of 1.
    /// </summary>
    [SerializeField]
    private int carriagesActivatedThisFrame;

    public int carriageCount
    {
        get
        {
            // Read from the data on every use, so it cannot be used once OnRemovalFromTrack has
            // cleared data.
            return trainData.carriageData.Length;
        }
    }

    /// <summary>
    /// Summed length of the carriages' collision, used as the train's extent in HasAssetsInRange;
    /// it is zero after ReturnModels.
    /// </summary>
    float totalCarriageLength;
    
    /// <summary>
    /// Fixed at kMaxCarriages slots, so carriageData may hold at most that many entries; slots past
    /// carriageCount stay null.
    /// </summary>
    AssetToken[] carriageModelTokens = new AssetToken[kMaxCarriages];
    AssetToken[] carriageCollisionTokens = new AssetToken[kMaxCarriages];

    [SerializeField]
    private TrainCarriageModel[] carriageModels = new TrainCarriageModel[kMaxCarriages];

    [SerializeField]
    private TrainCarriageCollision[] carriageCollision = new TrainCarriageCollision[kMaxCarriages];

    private TrainData trainData
    {
        get
        {
            return (TrainData)data;
        }
    }

    /// <summary>
    /// Toggles only carriages whose model active state differs from the requested one, and the
    /// collision follows the model. Switching on counts against the per-call limit; switching off
    /// does not.
    /// </summary>
    protected void SetModelsActive(bool active)
    {
        if (HasModels)
        {
            for (int i = 0; i < carriageCount; i++)
            {
                if (carriageModelTokens[i].assetGameObject.activeSelf != active)
                {
                    carriageModelTokens[i].assetGameObject.SetActive(active);
                    carriageCollisionTokens[i].assetGameObject.SetActive(active);

                    if (active)
                    {
                        if (carriagesActivatedThisFrame >= kMaxCarriagesActivatedPerFrame)
                            break;

                        carriagesActivatedThisFrame++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts at pCurrentCurve and pCurrentCurveDistance and steps against trainData.direction,
    /// carriage by carriage. The steps alternate between the gap to the next truck and the truck
    /// spacing, each continuing from where the last walk ended.
    /// </summary>
    protected override void UpdateModelPosition(UpdateType pUpdate, float pTotalDistanceTravelled, float pCurrentCurveDistance, TrackRefSpline pCurrentCurve, float pScaleZ = 1)
    {
        Vector3 scale = new Vector3(1,1,pScaleZ);

        // Each WalkSpline call overwrites tempSpline and tempDist, which chains the walks.
        // backwardsCompensation turns every rotation 180 degrees about Y when speedFactor is
        // positive.
        float tempDist = pCurrentCurveDistance;
        TrackRefSpline tempSpline = pCurrentCurve;
        float totalDist = 0;

        // When we are moving backwards, we need to cancel out the 180 degree orientation of the train.
        Quaternion backwardsCompensation = trainData.speedFactor > 0 ? Quaternion.Euler(0, 180, 0) : Quaternion.identity;

        // We work out the positions of the front and back trucks of each carriage from back to front.
        // back truck, front truck, back truck, front truck,...
        for (int i = 0; i < carriageCount; i++)
        {
            TrainCarriageModel modelData = carriageModels[i];
            TrainCarriageCollision collisionData = carriageCollision[i];

            bool addAsset = false;

            float carriageLengthRatio = 0; 
            if (i > 0)
            {
                // Example: for the leading carriage with length 12 and truckSpacing 8, the gap is
                // (12-8)/2 = 2. After a carriage of length 10 and spacing 6, the next gap is 2 + 2
                // = 4. Every gap is then scaled by pScaleZ.
                carriageLengthRatio = (carriageCollision[i - 1].carriageLength - carriageModels[i - 1].truckSpacing) * 0.5f;   
            }

            carriageLengthRatio += (collisionData.carriageLength - modelData.truckSpacing) * 0.5f;
            
            carriageLengthRatio *= pScaleZ;

            // totalDist is the distance back from the reference point; it is used to look up the
            // data's lateral offset for this truck.
            totalDist += carriageLengthRatio;
            float difference = TrackSplineWalker.WalkSpline(tempSpline, tempDist, -trainData.direction * carriageLengthRatio, out tempSpline, out tempDist);
            
            // A walk can end on another spline, so the baked spline is looked up for whichever
            // spline tempSpline now holds.
            ICurvyBaked bakeSpline = (tempSpline.owner.owner).GetCachedSpline(tempSpline);
            float bakedTF = bakeSpline.DistanceToTF(tempDist);

            Vector3 pos;
            Quaternion rot;

            data.GetLaneWalkerTotalSplineOffset(pTotalDistanceTravelled - totalDist, out pos, out rot);
            Quaternion orientFast = bakeSpline.GetOrientationFast(bakedTF);
            // The truck position is the spline point plus the data's offset rotated into the
            // spline's frame.
            Vector3 posA = bakeSpline.InterpolateFast(bakedTF) + (orientFast * pos);
            Quaternion rotA = (bakeSpline.GetOrientationFast(bakedTF) * rot) * backwardsCompensation;

            if (difference != 0)
            {
                addAsset = true;
            }

            // The second step spans the truck spacing to the carriage's other truck.
            totalDist += pScaleZ * modelData.truckSpacing;

            float difference2 = TrackSplineWalker.WalkSpline(tempSpline, tempDist, -trainData.direction * pScaleZ * modelData.truckSpacing, out tempSpline, out tempDist);

            bakeSpline = (tempSpline.owner.owner).GetCachedSpline(tempSpline);
            bakedTF = bakeSpline.DistanceToTF(tempDist);

            data.GetLaneWalkerTotalSplineOffset(pTotalDistanceTravelled - totalDist, out pos, out rot);
            orientFast = bakeSpline.GetOrientationFast(bakedTF);
            Vector3 posB = bakeSpline.InterpolateFast(bakedTF) + (orientFast * pos);
            Quaternion rotB = (bakeSpline.GetOrientationFast(bakedTF) * rot) * backwardsCompensation;

            if (difference2 != 0)
            {
                addAsset = true;
            }

            // The carriage meshes and collision sit halfway between the two trucks, with the
            // rotation blended by Slerp.
            Vector3 midWayPos = Vector3.Lerp(posA, posB, 0.5f);
            Quaternion midWayRot = Quaternion.Slerp(rotA, rotB, 0.5f);

            // Position of back of coach
            if (modelData.frontTruck)
            {
                // Trucks are optional and null-checked; carriageMeshes below is not checked.
                modelData.frontTruck.position = posA;
                modelData.frontTruck.rotation = rotA;
                modelData.frontTruck.localScale = scale;
            }

            // Position of front of coach
            if (modelData.backTruck)
            {
                modelData.backTruck.position = posB;
                modelData.backTruck.rotation = rotB;
                modelData.backTruck.localScale = scale;
            }

            // Position of carriage mesh folder
            modelData.carriageMeshes.position = midWayPos;
            modelData.carriageMeshes.rotation = midWayRot;
            modelData.carriageMeshes.localScale = scale;

            // Called after all of this carriage's transforms are set.
            modelData.OnViewUpdate();
            // Collision moves only when the Collision flag is passed.
            if ((pUpdate & UpdateType.Collision) == UpdateType.Collision)
            {
                // Position of collision
                collisionData._transform.position = midWayPos;
                collisionData._transform.rotation = midWayRot;
                collisionData._transform.localScale = scale;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }

    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
    }

    /// <summary>
    /// Non-null only between TakeModels and ReturnModels.
    /// </summary>
    public override bool HasModels
    {
        get
        {
            return carriageModels[0] != null;
        }
    }

    public override void TakeModels()
    {
        // While the Trollcopter pickup is enabled, no carriage pickups are spawned.
        bool hasTrollcopterPickup = SingletonMonoBehaviour<PickupManager>.Instance.IsPickupEnabled(ePickups.Trollcopter);
        float pickupYOffset = StaticTrackServiceProvider.Get().pickupManager.m_PickupYOffset;

        for (int i = 0; i < carriageCount; i++)
        {
            // This local hides the data field; this.data below refers to the field.
            TrainData.Carriage data = trainData.carriageData[i];

            serviceProvider.themedAssetProvider.TakeAsset(data.carriageModel, themeContext, out carriageModelTokens[i]);
            // Parented to this object with an identity local transform; UpdateModelPosition later
            // places it in world space.
            carriageModelTokens[i].assetTransform.parent = _transform;
            carriageModelTokens[i].assetTransform.localPosition = Vector3.zero;
            carriageModelTokens[i].assetTransform.localRotation = Quaternion.identity;
            carriageModelTokens[i].assetTransform.localScale = Vector3.one;
            
            carriageModels[i] = carriageModelTokens[i].GetCachedComponent<TrainCarriageModel>();
            
            serviceProvider.themedAssetProvider.TakeAsset(data.carriageCollision, themeContext, out carriageCollisionTokens[i]);
            carriageCollisionTokens[i].assetTransform.parent = _transform;
            carriageCollisionTokens[i].assetTransform.localPosition = Vector3.zero;
            carriageCollisionTokens[i].assetTransform.localRotation = Quaternion.identity;
            carriageCollisionTokens[i].assetTransform.localScale = Vector3.one;
            
            carriageCollision[i] = carriageCollisionTokens[i].GetCachedComponent<TrainCarriageCollision>();
            // The error is logged with the track data's object as context.
            if (!carriageCollision[i])
            {
                Debug.LogError("Expected train carriage collision to contain a TrainCarriageCollision object", this.data.gameObject);
            }

            // The grind group is set from contiguousGroup unless the collision asset keeps its own
            // collider names.
            if (!carriageCollision[i].preserveColliderNames)
            {
                carriageCollision[i].SetGrindGroup(this.data.contiguousGroup);
            }
            
            // Subscribed on each take and removed in ReturnModels.
            carriageCollision[i].OnTriggerBreakEvent += BreakObject;
            carriageCollision[i].OnTriggerSmashEvent += SmashObject;

            if (!hasTrollcopterPickup && !string.IsNullOrEmpty(data.pickupModel))
            {
                for (int j = 0; j < data.pickupCount; j++)
                {
                    AssetToken pickupToken;
                    serviceProvider.themedAssetProvider.TakeAsset(data.pickupModel, themeContext, out pickupToken);
                    PickupBase pickupBase = pickupToken.GetCachedComponent<PickupBase>();
                    // Marked non-static while the train carries it; ReturnModels sets it back.
                    pickupBase.m_Static = false;
                    Vector3 pickupVerticalOffset = data.GetPickupOffset(j, carriageCollision[i].carriagePickupLength, pickupYOffset);

                    // Parented under carriageMeshes so the pickup follows the carriage; its world
                    // position comes from the model's offset helper.
                    pickupToken.assetTransform.parent = carriageModels[i].carriageMeshes;
                    pickupToken.assetTransform.position = carriageModels[i].GetPickupPosFromOffset(carriageCollision[i], pickupVerticalOffset); // Position collectables on track
                    pickupToken.assetTransform.localRotation = Quaternion.identity;

                    pickupToken.assetGameObject.SetActive(true);
                    pickups.Add(pickupBase);
                    pickupModelTokens.Add(pickupToken);
                }
            }         

            // Gives the model and the collision references to each other.
            carriageModels[i].AppliedToTrack(carriageCollision[i]);
            carriageCollision[i].AppliedToTrack(carriageModels[i]);
        }

        totalCarriageLength = TrainData.GetTotalTrainLength(carriageCollision);
    }

    /// <summary>
    /// Stays Appearing until a break or smash. Only Appearing lets UpdateAssetsInRange switch
    /// carriages back on, so broken or smashed carriages stay hidden until OnAppliedToTrack resets
    /// this.
    /// </summary>
    eCarraigeActivityState carriageActivityState = eCarraigeActivityState.Appearing;

    /// <summary>
    /// Hides every carriage's model and collision at once.
    /// </summary>
    void BreakObject(TrackObjectCollision sender, Collider obj)
    {
        carriageActivityState = eCarraigeActivityState.Collided;

        for (int i = 0; i < carriageCount; i++)
        {
            carriageModelTokens[i].assetGameObject.SetActive(false);
            carriageCollisionTokens[i].assetGameObject.SetActive(false);
        }
    }

    void SmashObject(TrackObjectCollision sender, Collider obj)
    {
        carriageActivityState = eCarraigeActivityState.Smashing;

        SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallengeTriple("A_TrainChickenMaster", "Rank{0}_TrainChickenMaster");

        // Started by name so that ReturnModels can stop it with StopCoroutine("Smash").
        StartCoroutine("Smash");
    }

    IEnumerator Smash()
    {
        // The coin stream used below needs serviceProvider to be a HugoTrackServiceProvider.
        HugoTrackServiceProvider miderelServices = (HugoTrackServiceProvider)serviceProvider;

        // Hide all collision up front
        for (int i = 0; i < carriageCount; ++i)
        {
            // All collision is switched off first, so no further triggers fire while the carriages
            // are smashed one after another.
            carriageCollision[i].gameObject.SetActive(false);
        }
        
        // Smash one carraige at a time
        for (int i = 0; i < carriageCount; ++i)
        {
            TrainCarriageCollision collision = carriageCollision[i];
            TrainCarriageModel model = carriageModels[i];
       
            model.gameObject.SetActive(false);

            if (model.smashSfx != null)
            {
                if (SingletonMonoBehaviour<AudioPoolManager>.Instance)
                {
                    SingletonMonoBehaviour<AudioPoolManager>.Instance.PlayClip(model.smashSfx, kSmashSFXVolume);
                }
            }

            // Re-expresses the particle placeholder's pose, taken relative to the collision
            // object, in the carriage meshes' space. Column 3 of the result is its translation,
            // which is used as the smash point.
            Matrix4x4 unscaledParticleTransform = model.carriageMeshes.transform.localToWorldMatrix * collision.transform.worldToLocalMatrix * collision.smashParticlePlaceholder.transform.localToWorldMatrix;
            Vector3 smashedPosition = unscaledParticleTransform.GetColumn(3);
            SingletonMonoBehaviour<TrackParticleMgr>.Instance.PlayAtPoint(model.smashParticlesName, smashedPosition, Matrix44_GetRotation.GetRotation(unscaledParticleTransform));

            ////////////////////////////

            int smashCoinCount = collision.smashCoinCount;
            // Coins stream from the smash point. The coroutine then waits 0.1 seconds, so with
            // five carriages the last is smashed 0.4 seconds after the first.
            miderelServices.coinStreamController.StartCoinStream(miderelServices.themedAssetProvider, themeContext, smashedPosition, null, 1f, 10f, null, smashCoinCount);

            /////////////////////////

            yield return new WaitForSeconds(0.1f);
        }
    }

    public override void ReturnModels()
    {
        // Stopped first so the coroutine cannot touch assets that are being returned.
        StopCoroutine("Smash");

        //Return pickups back to pickupManager
        var pickupIndex = pickupModelTokens.Count;
        // Walks from the end so that RemoveAt never shifts an index still to be visited.
        while((--pickupIndex) >= 0)
        {
            pickups[pickupIndex].m_Static = true;
            pickups.RemoveAt(pickupIndex);

            pickupModelTokens[pickupIndex].Return();
            pickupModelTokens.RemoveAt(pickupIndex);
        }

        // Loops over the data's carriages, so this must run while data is still set; base
        // OnRemovalFromTrack calls it first.
        for (int i = 0; i < trainData.carriageData.Length; i++)
        {
            carriageModels[i].RemovedFromTrack();
            carriageCollision[i].RemovedFromTrack();

            carriageCollision[i].OnTriggerBreakEvent -= BreakObject;
            carriageCollision[i].OnTriggerSmashEvent -= SmashObject;

            // Slots are nulled so that HasModels reads false afterwards.
            carriageCollisionTokens[i].Return();
            carriageCollisionTokens[i] = null;
            carriageCollision[i] = null;

            carriageModelTokens[i].Return();
            carriageModelTokens[i] = null;
            carriageModels[i] = null;
        }

        totalCarriageLength = 0;
    }

    public override bool HasAssetsInRange(float pDistToMiderel, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType)
    {
        // The train spans from startDistance to startDistance plus totalCarriageLength.
        float startDistance = data.startDistance;
        float endDistance = data.startDistance + totalCarriageLength;

        // If the moving forwards then the view close it is the far distance relative to Miderel and visa versa.
        float viewMin, viewMax;
        // Example: startDistance 20, totalCarriageLength 30 and totalDistance 5. Going forwards
        // this gives -45 to -15; going backwards it gives 15 to 45.
        if (data.speedFactor < 0) // going backwards
        {
            viewMin = -1 * (-startDistance + totalDistance);
            viewMax = -1 * (-endDistance + totalDistance);
        }
        else
        {
            viewMin = 1 * (-endDistance + totalDistance);
            viewMax = 1 * (-startDistance + totalDistance);
        }

        return TrackLayer.IsInRange(viewMin, viewMax, trackLayerScale, pDistToMiderel, pRangeAhead, pRangeBehind, pRangeType);
    }

    public override void OnAppliedToTrack(TrackBase pTrack, TrackServiceProvider pServiceProvider, TrackLayerCache pLayerCache, ResourceMan.Context pThemeContext, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
    {
        // Reset before base runs, because base takes the models, and a leftover Collided or
        // Smashing state would stop the carriages from reappearing.
        carriageActivityState = eCarraigeActivityState.Appearing;

        base.OnAppliedToTrack(pTrack, pServiceProvider, pLayerCache, pThemeContext, pData, pTrackLayerDistanceOffset, pTrackLayerDistanceMax, pTrackLayerScale);

        for (int i = 0; i < carriageCount; ++i)
        {
            // The models exist once base has run; each carriage is told its index.
            carriageModels[i].OnPlacedInTrack(i);
        }
    }

    public override void OnRemovalFromTrack()
    {
        base.OnRemovalFromTrack();
    }

    public override void UpdateAssetsInRange(float pDistViewToMiderel, float pAssetRangeAhead, float pAssetRangeBehind)
    {
        // Starts a new activation budget for this call.
        carriagesActivatedThisFrame = 0;

        // Activation happens before base repositions the models, so newly shown carriages are
        // placed in this same call.
        if (carriageActivityState == eCarraigeActivityState.Appearing && HasModels)
        {
            for (int carriage = 0; carriage < carriageCount; ++carriage)
            {
                if (carriageModelTokens[carriage].assetGameObject.activeSelf == false)
                {
                    carriageModelTokens[carriage].assetGameObject.SetActive(true);
                    carriageCollisionTokens[carriage].assetGameObject.SetActive(true);

                    if (carriagesActivatedThisFrame >= kMaxCarriagesActivatedPerFrame)
                        break;

                    carriagesActivatedThisFrame++;
                }
            }
        }

        base.UpdateAssetsInRange(pDistViewToMiderel, pAssetRangeAhead, pAssetRangeBehind);
    }

    private enum eCarraigeActivityState
    {
        Appearing,
        Collided,
        Smashing
    }
}

/*
 * Streams in a chain of side-popper carriages, each built from a model asset and a collision asset
 * taken from the themed asset provider, and places them relative to the object's spline position.
 * TakeModel builds every carriage, links each model with its collision, and places the collision
 * bodies once. UpdateAssetsInRange then moves only the models, using the distance to Hugo. A break
 * collision hides the whole chain. A smash reports a challenge and starts a coroutine that smashes
 * carriages outward from the hit one, with sound, particles and coin streams. ReturnModel stops
 * that coroutine and returns all tokens.
 */
using System;
using System.Collections;
using UnityEngine;
using ResourceMan;
using Curvy;

[ExecuteInEditMode]
public class SidePopperTrackView : TrackObjectTrackView
{
    /// <summary>
    /// Fixed capacity of the per-carriage arrays; the data's carriage count must not exceed it,
    /// because TakeModel indexes the arrays directly.
    /// </summary>
    private const int kMaxCarriages = 20;
    public enum State   { Waiting, Active, Deactivated };
    public const float kSmashSFXVolume = 1.0f;
    public const int   kSmashCoinCount = 3;
    /// <summary>
    /// Flags choose which half of each carriage UpdateCarriages moves; both can be combined, and
    /// zero makes it return at once.
    /// </summary>
    [Flags]
    private enum UpdateMode { Models = 1 << 0, Collision = 1 << 1 };

    /// <summary>
    /// Last distance passed to UpdateAssetsInRange, kept serialized for inspection and reset to
    /// float.MinValue on each application.
    /// </summary>
    [SerializeField] private float                     debugLastDistanceToHugo;
    [SerializeField]private SidePopperData           data { get { return (SidePopperData)base.data; } }
    private AssetToken[]                               carriageModelTokens     = new AssetToken[kMaxCarriages];
    private AssetToken[]                               carriageCollisionTokens = new AssetToken[kMaxCarriages];
    [SerializeField]private SidePopperCollision[]      carriageCollision       = new SidePopperCollision[kMaxCarriages];
    [SerializeField]private SidePopperModel[]          carriageModels          = new SidePopperModel[kMaxCarriages];

    /// <summary>
    /// The count is read from the data on every access, so all per-carriage loops follow the
    /// current data.
    /// </summary>
    public int carriageCount { get { return this.data.carriages.Length; } }


    protected override void Awake()
    {
        base.Awake();
    }
    protected override void OnDrawGizmos()
    {
        this.DrawGizmos(false);
    }
    protected override void OnDrawGizmosSelected()
    {
        this.DrawGizmos(true);
    }

    public override void OnAppliedToTrack(TrackBase pTrack, TrackServiceProvider pServiceProvider, TrackLayerCache pLayerCache, ResourceMan.Context pThemeContext, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
    {
        base.OnAppliedToTrack(pTrack, pServiceProvider, pLayerCache, pThemeContext, pData, pTrackLayerDistanceOffset, pTrackLayerDistanceMax, pTrackLayerScale);
        debugLastDistanceToHugo = float.MinValue;
    }

    public override void UpdateAssetsInRange(float pDistViewToHugo, float pAssetRangeAhead, float pAssetRangeBehind)
    {
        base.UpdateAssetsInRange(pDistViewToHugo, pAssetRangeAhead, pAssetRangeBehind);
        debugLastDistanceToHugo = pDistViewToHugo;
        if (this.hasModels) {
            // A zero sum of start and overrun distance is reported as invalid data, and the models
            // are left where they are.
            if (this.data.startDistance + this.data.overrunDistance == 0)
                Debug.LogError("SidePopper data is invalid. StartDistance + OverrunDistance cannot be zero", this.data.gameObject);
            else
                this.UpdateCarriages(pDistViewToHugo, UpdateMode.Models);
        }
    }

    /// <summary>
    /// Models count as present once the first collision slot is filled; TakeModel fills it and
    /// ReturnModel clears it.
    /// </summary>
    public override bool hasModels { get { return this.carriageCollision[0] != null; } }

    protected override void TakeModel()
    {
        for (int i = 0; i < this.carriageCount; i++) {
            ModelCollisionPaths prefabPaths = this.data.carriages[i];
            AssetToken modelToken;
            serviceProvider.themedAssetProvider.TakeAsset(prefabPaths.model, this.themeContext, out modelToken);
            AssetToken collisionToken;
            serviceProvider.themedAssetProvider.TakeAsset(prefabPaths.collision, this.themeContext, out collisionToken);
            Transform modelTransform     = modelToken.assetTransform;
            Transform collisionTransform = collisionToken.assetTransform;
            Transform parentTransform    = this._transform;
            // The model is reset to the parent's origin with unit scale; UpdateCarriages sets its
            // final world pose later.
            modelTransform .parent = parentTransform;
            collisionTransform.parent = parentTransform;
            modelTransform .localPosition = Vector3.zero;
            modelTransform .localRotation = Quaternion.identity;
            Vector3 one = Vector3.one;
            modelTransform .localScale = one;
            collisionTransform.localScale = one;
            this.carriageCollision[i]       = collisionToken.GetCachedComponent<SidePopperCollision>();
            this.carriageCollisionTokens[i] = collisionToken;
            this.carriageModelTokens    [i] = modelToken;
            this.carriageModels    [i] = modelToken.GetCachedComponent<SidePopperModel>();

            modelToken.assetGameObject.SetActive(true);
            this.carriageModels[i].AppliedToTrack(this.carriageCollision[i]);
            this.carriageCollision[i].AppliedToTrack(this.carriageModels[i]);
            this.carriageCollision[i].OnTriggerSmashEvent += OnHugoSmash;
            this.carriageCollision[i].OnTriggerBreakEvent += OnHugoCollision;
        }
        // Collision bodies are placed and activated only here, at distance 0; later range updates
        // pass Models only, so the colliders keep this pose while the models move.
        this.UpdateCarriages(0, UpdateMode.Collision);
    }

    protected override void ReturnModel()
    {
        if (!this.hasModels) return;
        // Stops a running smash ripple before the arrays are cleared, so SmashCarriage does not
        // read the emptied entries; the string form matches the string-started coroutine in
        // OnHugoSmash.
        this.StopCoroutine("Smash");
        for (int i = 0; i < this.carriageCount; i++) {
            this.carriageCollision[i].OnTriggerSmashEvent -= OnHugoSmash;
            this.carriageCollision[i].OnTriggerBreakEvent -= OnHugoCollision;
            this.carriageModels[i].RemovedFromTrack();
            this.carriageCollision[i].RemovedFromTrack();
            this.carriageModelTokens[i].Return();
            this.carriageModelTokens[i] = null;
            this.carriageCollisionTokens[i].Return();
            this.carriageCollisionTokens[i] = null;
            this.carriageModels[i] = null;
            this.carriageCollision[i] = null;
        }
    }

    private void UpdateCarriages(float pDistanceViewToHugo, UpdateMode pUpdateMode)
    {
        if (pUpdateMode == (UpdateMode)0) return;
        Vector3 offset;
        Quaternion orientation;
        this.data.GetSidePopperSplineOffset(pDistanceViewToHugo, out offset, out orientation);
        Vector3 splinePos   = this.spline.InterpolateFast (this.trackSplineTf);
        Quaternion splineRot = this.spline.GetOrientationFast(this.trackSplineTf);
        // Carriages are laid back along data.direction, with each centre placed half its own
        // length plus half the previous carriage's length behind the one before. Example: lengths
        // 4, 6 and 2 give offsets 0, -5 and -9.
        float totalCarriageDistance = 0;
        for (int i = 0; i < this.carriageCount; i++) {
            if (i > 0) {
                totalCarriageDistance -= 0.5f * (this.carriageCollision[i - 1].length + this.carriageCollision[i].length);
            }
            Vector3 distance = this.data.direction * totalCarriageDistance;

            if ((pUpdateMode & UpdateMode.Models) == UpdateMode.Models) {
                // The position is the spline point plus the popper offset and the carriage
                // spacing, both rotated into the spline's frame.
                this.carriageModelTokens[i].assetTransform.position  = splinePos + splineRot * (offset + distance);
                this.carriageModelTokens[i].assetTransform.rotation  = splineRot * orientation;
                this.carriageModels[i].UpdateWheels();
            }

            if ((pUpdateMode & UpdateMode.Collision) == UpdateMode.Collision) {
                this.carriageCollisionTokens[i].assetTransform.position  = splinePos + splineRot * (offset + distance);
                this.carriageCollisionTokens[i].assetTransform.rotation  = splineRot * orientation;
                this.carriageCollisionTokens[i].assetGameObject.SetActive(true);
            }
        }
    }

    private void OnHugoCollision(TrackObjectCollision sender, Collider obj)
    {
        for (int i = 0; i < this.carriageCount; i++) {
            // A break collision from any carriage hides the model and collision of every carriage.
            this.carriageModelTokens[i].assetGameObject.SetActive(false);
            this.carriageCollisionTokens[i].assetGameObject.SetActive(false);
        }
    }

    private void OnHugoSmash(TrackObjectCollision pTrackObjectCollision, Collider pOtherCollider) {
        SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallengeTriple("A_TrainChickenMaster", "Rank{0}_TrainChickenMaster");
        this.StartCoroutine("Smash", pTrackObjectCollision);
    }

    private IEnumerator Smash(TrackObjectCollision pTrackObjectCollision)
    {
        for (int i = 0; i < this.carriageCount; i++) {
            // All colliders are switched off first, so no carriage collides again while the ripple
            // runs.
            this.carriageCollision[i].gameObject.SetActive(false);
        }
        // Smashing spreads outward from the carriage that was hit, one step every 0.1 s. Example:
        // with 5 carriages hit at index 2, carriage 2 goes first, then 3 and 1, then 4 and 0;
        // later indices fall outside the chain and SmashCarriage ignores them.
        int offsetIndex = Array.IndexOf(this.carriageCollision, pTrackObjectCollision);
        int offset = 0;
        while (offset < this.carriageCount) {
            this.SmashCarriage(offsetIndex + offset);
            if (offset > 0) this.SmashCarriage(offsetIndex - offset);
            offset += 1;
            yield return new WaitForSeconds(0.1f);
        }
    }

    private void SmashCarriage(int c) {
        // Out-of-range indices produced by the ripple are ignored here.
        if (c < 0 || c >= this.carriageCount) return;
        SidePopperCollision collider = this.carriageCollision[c];
        SidePopperModel     model    = this.carriageModels[c];
        model.gameObject.SetActive(false);
        if (model.smashSfx != null) {
            AudioPoolManager instance = SingletonMonoBehaviour<AudioPoolManager>.Instance;
            if (instance) instance.PlayClip(model.smashSfx, kSmashSFXVolume);
        }
        // Maps poses given in the collision object's space onto the model's transform, so the
        // placeholders on the collision asset follow the model.
        Matrix4x4 particleMatrix = model.transform.localToWorldMatrix * collider.transform.worldToLocalMatrix;
        int particleCount = collider.smashParticlePlaceholders.Length;
        for (int i = 0; i < particleCount; i++) {
            Matrix4x4 particleMatrix2 = particleMatrix * collider.smashParticlePlaceholders[i].transform.localToWorldMatrix;
            // Column 3 of the matrix holds the translation.
            Vector3 position = particleMatrix2.GetColumn(3);
            SingletonMonoBehaviour<TrackParticleMgr>.Instance.PlayAtPoint(model.smashParticlesName, position, Matrix44_GetRotation.GetRotation(particleMatrix2));
            // Each placeholder also starts a coin stream at its point; the cast requires the
            // service provider to be a HugoTrackServiceProvider.
            HugoTrackServiceProvider hugoTrackServiceProvider = (HugoTrackServiceProvider)serviceProvider;
            hugoTrackServiceProvider.coinStreamController.StartCoinStream(hugoTrackServiceProvider.themedAssetProvider, this.themeContext, position, null, 1, 10, null, kSmashCoinCount);
        }
    }
}

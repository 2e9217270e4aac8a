/*
 * Drives a track object that can be broken once. When applied to the track it starts intact, and
 * while a model is taken it listens to the collision component's break event. The first break
 * switches the state to Broken, disables the collision object, and swaps the model's original
 * object for its broken one. It also plays an optional sound and particle effect. Model and
 * collision components are fetched from the base class's asset tokens in TakeModel and released in
 * ReturnModel, so the view can be applied before any model is present.
 */
using UnityEngine;
using ResourceMan;
using Curvy;

public class BreakableObjectTrackView : TrackObjectTrackView
{
    public const float kSFXVolume = 1.0f;
    public enum eState
    {
        Original,
        Broken
    }
    public ITrackObjectData iData { get; set; }

    [SerializeField]
    private eState             state;
    [SerializeField]
    private BreakableObjectModel       breakableModel;
    [SerializeField]
    private BreakableObjectCollision   breakableCollision;
	
    public override void OnAppliedToTrack(TrackBase pTrack, TrackServiceProvider pServiceProvider, TrackLayerCache pLayerCache, ResourceMan.Context pThemeContext, ITrackObjectData pData, float pTrackLayerDistanceOffset, float pTrackLayerDistanceMax, float pTrackLayerScale)
    {
        base.OnAppliedToTrack(pTrack, pServiceProvider, pLayerCache, pThemeContext, pData, pTrackLayerDistanceOffset, pTrackLayerDistanceMax, pTrackLayerScale);
        this.iData = pData;
        // Every application to the track resets the view to intact, so a reused view does not
        // carry a broken state over.
        this.state = eState.Original;
        this.UpdateActive(this.state);
    }



    protected override void TakeModel()
    {
        base.TakeModel();
        this.breakableModel     = this.modelToken.GetCachedComponent<BreakableObjectModel>();
        this.breakableCollision = this.collisionToken.GetCachedComponent<BreakableObjectCollision>();
        // The subscription lasts only as long as the taken model; ReturnModel removes it before
        // the base class returns the tokens.
        this.breakableCollision.OnBreakableCollision += OnBreakableCollision;
        this.UpdateActive(this.state);
    }

    protected override void ReturnModel()
    {
        this.breakableCollision.OnBreakableCollision -= OnBreakableCollision;
        this.breakableCollision = null;
        this.breakableModel     = null;
        base.ReturnModel();
    }



    private void OnBreakableCollision(BreakableObjectCollision pSender)
    {
        // Guarding on Original makes every collision event after the first break do nothing.
        if (this.state == eState.Original) {
            this.state = eState.Broken;
            this.UpdateActive(this.state);
            if (this.breakableModel.sfx != null) {
                AudioPoolManager instance = SingletonMonoBehaviour<AudioPoolManager>.Instance;
                if (instance) instance.PlayClip(this.breakableModel.sfx, kSFXVolume, 1.0f, false, null);
            }

            if (!string.IsNullOrEmpty(this.breakableModel.particlesName))
            {
                // The particles are attached to the HugoController's transform and started at the
                // pose of the model's particle placeholder.
                var hugoTransform = SingletonMonoBehaviour<HugoController>.Instance.m_HugoTransform;
                bool success = SingletonMonoBehaviour<TrackParticleMgr>.Instance.PlayOnTransform(
                    this.breakableModel.particlesName,
                    hugoTransform,
                    this.breakableModel.particlePlaceholder.transform.position,
                    this.breakableModel.particlePlaceholder.transform.rotation
                );
            }

        }
    }


    public void UpdateActive(eState activeState)
    {
        // Both null checks are needed because OnAppliedToTrack calls this before TakeModel may
        // have supplied the tokens and components.
        if (this.collisionToken != null) this.collisionToken.assetGameObject.SetActive(activeState == eState.Original);
        if (this.breakableModel != null) {
            this.breakableModel.original.SetActive(this.state == eState.Original);
            if (this.breakableModel.broken != null) this.breakableModel.broken.SetActive(this.state == eState.Broken);
        }
    }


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
}

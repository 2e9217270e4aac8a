/*
 * Holds the named zone looks and moves the scene from one to another. DoEffect either applies a
 * zone at once or stores start and target snapshots, a start z and a length. LateUpdate then
 * blends by the runner's progress and a bloom countdown. Once both are complete it switches music
 * and zone particles. Triggers reach it through the singleton instance.
 */
#define MOONBUG
#define MOONBUG_ARTIST
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;
using UnityEngine.Serialization;

public class EffectsManager : SingletonMonoBehaviour<EffectsManager>, ValidationUtility.IValidatable
{
    [FormerlySerializedAs("m_Camera")]
    public Camera m_MainCamera;
    public GameObject m_SkyCameraRoot;
    public Texture2D m_GradientTexture;

    public Renderer m_ZoneParticleRenderer;
    public ParticleSystem m_ZoneParticleSystem;

    [FormerlySerializedAs("m_Settings")]
    public List<EffectsState> m_EffectStates;

    /// <summary>
    /// Bloom countdown in seconds; its reciprocal start value, stored in m_BloomTimeDelta, turns
    /// the countdown into progress from 0 to 1.
    /// </summary>
    private float m_BloomTime = 1;
    private float m_BloomTimeDelta;
    private float m_TransitionStartPosition = 1;
    private float m_TransitionLength;
    private float m_DistanceCurve = 0.1f;

    private TransitionData m_TransitionData;
    private bool m_TransitionMusic;

    private Skybox m_Skybox;
    private BloomOptimized m_FastBloom;

    [System.NonSerialized]
    private EffectsState m_LastEffect;

	[System.NonSerialized]
    private EffectsState m_NextEffect;

    [SerializeField]
    private EffectsState m_CurrentEffect;

    [NonSerialized]
    public bool editMode;
    public bool useHSBColorLerp = true;


    void ValidationUtility.IValidatable.RunValidation()
    {

    }

    public EffectsState CurrentEffect => m_CurrentEffect;

    void  Start()
    {
		// Bloom starts disabled; it and the skybox, which may be null, are handed to every
		// ApplyLerped call.
		m_FastBloom = m_MainCamera.GetComponent<BloomOptimized>();
		if(m_FastBloom != null)
			m_FastBloom.enabled = false;
		
		m_Skybox = (Skybox) m_MainCamera.GetComponent(typeof(Skybox));
		
	}

	public bool IsTransitioning()
	{
		return (m_NextEffect != null);
	}
	
	void LateUpdate()
	{
        if (m_NextEffect != null)
        {
            m_BloomTime -= Time.deltaTime;
            if (m_BloomTime < 0)
                m_BloomTime = 0;

            // Gives 0 at the start of the countdown and 1 once it reaches zero, then the target's
            // bloom curve shapes the value.
            float bloomTime = 1.0f - m_BloomTime * m_BloomTimeDelta;
            bloomTime = m_NextEffect.BloomCurve.Evaluate(bloomTime);

            // Progress is how far the runner's collision front has passed the start z, as a
            // fraction of the length. For example, start 100, length 20 and front 110 give 0.5.
            float transitionPosition = Mathf.Clamp01((SingletonMonoBehaviour<HugoController>.Instance.GetHugoCollisionFront().z - m_TransitionStartPosition) / m_TransitionLength);
            if(m_TransitionData != null && m_TransitionData.transitionCurve != null)
            {
				transitionPosition = m_TransitionData.transitionCurve.Evaluate(transitionPosition);
			}

            m_CurrentEffect.Lerp(m_LastEffect, m_NextEffect, transitionPosition, bloomTime, useHSBColorLerp);
            m_CurrentEffect.ApplyLerped(m_SkyCameraRoot, m_Skybox, m_FastBloom, m_GradientTexture);

            // Completion needs the curved progress to reach 1, so a transition curve ending below
            // 1 keeps blending. After completion the target becomes current and both snapshots are
            // cleared, which ends IsTransitioning.
            if (m_BloomTime == 0 && transitionPosition >= 1.0f)
            {
				if(m_NextEffect.audioChange && m_TransitionMusic)
				{
                    this.PlayMusic(m_NextEffect);
				}
                m_NextEffect.ApplyZoneParticles();
                m_CurrentEffect = m_NextEffect;
                m_NextEffect = null;
                m_LastEffect = null;
            }
        }
        // Reapplies every frame while editMode is set, so edited values show without a transition.
        if (editMode)
        {
            m_CurrentEffect.ApplyLerped(m_SkyCameraRoot, m_Skybox, m_FastBloom, m_GradientTexture);
        }
    }

    /// <summary>
    /// Scans the context from its last entry back and returns the first entry naming a known
    /// effect, so later entries win. It returns null when none match.
    /// </summary>
    public string FindZoneName(ResourceMan.Context lThemeContext)
    {
        for(int a = lThemeContext.count; --a >= 0; )
        {
            for (int i = 0; i < m_EffectStates.Count; ++i)
            {
                if (m_EffectStates[i].effectName == lThemeContext[a])
                {
                    return lThemeContext[a];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search by name; with duplicate names the first one in the list wins.
    /// </summary>
    public EffectsState FindEffectsState(string lZoneName)
    {
	    for(int i = 0;i < m_EffectStates.Count; ++i)
	    {
	    	if(m_EffectStates[i].effectName == lZoneName)
	    	{
				return m_EffectStates[i];
	    	}
	    }
        return null;
    }

    public void DoEffect(string lZoneName, TransitionData lTransitionData = null, bool lMusic = false, float lTransitionLength = 0, float lStartTransitionOffset = 0f )
    {
        EffectsState lEffect = FindEffectsState(lZoneName);
        if (lEffect != null)
        {
            DoEffect( lEffect , lTransitionData, lMusic, lTransitionLength, lStartTransitionOffset);
        }
    }
    public void DoEffect(EffectsState lEffect, TransitionData lTransitionData,  bool lMusic = false, float lTransitionLength = 0, float lStartTransitionOffset = 0f)
    {
		 
		MoonBug.Log( string.Format("[Effects] Zone Change : {0} evaluated at Unscaled Distance: (Unscaled:{1}) ", lEffect.effectName , SingletonMonoBehaviour<HugoController>.Instance.DistanceUnscaled ) );
        
        
        // Clearing the target first stops any running blend, even when the new zone has no render
        // change.
        m_NextEffect = null;
		if(lEffect.renderChange)
		{
			// Instant path, also taken for the first zone: it applies a copy at once and resets
			// the transition fields. Because near-zero lengths go here, LateUpdate never divides
			// by a zero length.
			if(m_CurrentEffect == null || Mathf.Approximately(lTransitionLength, 0))
			{
				m_CurrentEffect = new EffectsState();
				m_CurrentEffect.CopyFrom(lEffect);
				m_CurrentEffect.ApplyLerped(m_SkyCameraRoot,m_Skybox, m_FastBloom, m_GradientTexture);
                if(lEffect.audioChange && lMusic)
                {
                    this.PlayMusic(lEffect);
                }
				m_LastEffect = null;
				m_NextEffect = null;
				m_TransitionMusic = false;
				m_BloomTime = 0;
				m_TransitionData = null;
				m_TransitionLength = m_TransitionStartPosition = 0;

			}
			else
			{
                StopCurretZoneParticles();
				m_NextEffect = new EffectsState();
				m_NextEffect.CopyFrom(lEffect);

				// Lerp is called on the current effect itself each frame, so the start state is
				// kept as a separate copy.
				m_LastEffect = new EffectsState();
				m_LastEffect.CopyFrom(m_CurrentEffect);
				m_BloomTime = Mathf.Max( 0.001f, m_LastEffect.bloomTime );
				m_BloomTimeDelta = 1.0f / m_BloomTime;

                // The blend begins startOffset units ahead of the runner's present collision
                // front.
                m_TransitionStartPosition = SingletonMonoBehaviour<HugoController>.Instance.GetHugoCollisionFront().z + lStartTransitionOffset;
                m_TransitionData = lTransitionData;
				m_TransitionLength = lTransitionLength;
                m_TransitionMusic = lMusic;

			}
		}
    } 

    public float GetMaxDrawDistance()
    {
        return  m_CurrentEffect.fog2End;
    }

	/// <summary>
	/// Unknown zone names do nothing.
	/// </summary>
	public void PlayMusic( string lZoneName )
	{
		EffectsState lEffect =FindEffectsState(lZoneName);
		if (lEffect != null)
		{
			this.PlayMusic( lEffect );
		}
	}

    public void PlayMusic(EffectsState effect)
    {
		SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = effect.m_Music;
		SingletonMonoBehaviour<MusicBehaviour>.Instance.PlayingAmbient = effect.m_Ambient;
	}

    /// <summary>
    /// Reads CurrentEffect without a null check, so a current effect must already exist.
    /// </summary>
    public void PlayCurrentEffectMusic()
    {
        if (CurrentEffect.audioChange)
        {
            this.PlayMusic(CurrentEffect);
        }
    }

    public void PlayCurretZoneParticles()
	{
		if(m_CurrentEffect != null)
		{
			m_CurrentEffect.ApplyZoneParticles();
		}
	}

	public void StopCurretZoneParticles()
	{
		if(m_ZoneParticleSystem != null)
		{
			m_ZoneParticleSystem.Stop();
		}
	}
}

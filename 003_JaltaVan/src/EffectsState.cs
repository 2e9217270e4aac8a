/*
 * Holds one named set of rendering and audio settings and pushes them into the scene. These cover
 * two fog layers, character tint, background mode, sky gradient, camera clear color, bloom, music,
 * ambient sound and zone particles. A blend is built by calling Lerp on a target instance with two
 * source states. ApplyLerped then writes fog to the curved-world controller and RenderSettings,
 * sets bloom, and ends in ApplySkybox, which bakes the sky gradient into a texture and picks the
 * camera clear mode. ApplyZoneParticles runs separately and drives the shared particle system on
 * EffectsManager.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityStandardAssets.ImageEffects;

[System.Serializable]
public class EffectsState
{
    /// <summary>
    /// Number of evenly spaced samples taken when blending two gradients; Unity's Gradient accepts
    /// at most eight color keys.
    /// </summary>
    const int kGradient_MaxKeys = 8;
    /// <summary>
    /// Pixel height of the baked sky gradient texture, which SetGradientTexture makes one pixel
    /// wide.
    /// </summary>
    const int kGradientTextureHeight = 32;

    /// <summary>
    /// Chooses how the sky is drawn; ApplySkybox maps each value to a camera clear mode and toggles
    /// the matching sky object.
    /// </summary>
    public enum eBackground
    {
        SkyQuad = 0,
        SkyBox,
        SkyCamera
    }

    /// <summary>
    /// FormerlySerializedAs lets assets saved under the old field name still load into the renamed
    /// field.
    /// </summary>
    [FormerlySerializedAs("zoneName")]
    public string effectName;

	public bool audioChange = false;

	public bool renderChange = false;
	
	public bool fogActive = false;
	public Color fogColor;
    public float fogDensity;
    public float fogStart = 0;
    public float fogEnd;

    public Color fog2Color;
    public float fog2Density;
    public float fog2Start = 0;
    public float fog2End;

    public Color characterTint = Color.white;
    public eBackground backgroundMode = eBackground.SkyQuad;
    public Gradient skyQuadGradient = null;
    public Material skyBoxMaterial = null;
    public Color cameraClearColor;

    [FormerlySerializedAs("bloomThresholdMin")]
    public float bloomThreshold;

    [FormerlySerializedAs("bloomIntensityMin")]
    public float bloomIntensity;

    public AnimationCurve BloomCurve;
    public float bloomTime;

    public TransitionData[] transitions = new TransitionData[0];

    public MusicBehaviour.Music m_Music;
    public MusicBehaviour.eAmbient m_Ambient;

    public Texture2D m_ZoneParticleTexture;
    public bool m_ZoneParticles;

    /// <summary>
    /// Copies every setting except transitions. The gradient is duplicated through GradientCopy,
    /// while materials, textures and the bloom curve stay shared references. A null skyQuadGradient
    /// on the source throws inside GradientCopy.
    /// </summary>
    public void CopyFrom(EffectsState pSource)
    {
        effectName = pSource.effectName;
        audioChange = pSource.audioChange;
        renderChange = pSource.renderChange;
		
        fogActive = pSource.fogActive;
        fogColor = pSource.fogColor;
        fogDensity = pSource.fogDensity;
        fogStart = pSource.fogStart;
        fogEnd = pSource.fogEnd;
        fog2Color = pSource.fog2Color;
        fog2Density = pSource.fog2Density;
        fog2Start = pSource.fog2Start;
        fog2End = pSource.fog2End;
        characterTint = pSource.characterTint;
        backgroundMode = pSource.backgroundMode;
        skyQuadGradient = GradientCopy (pSource.skyQuadGradient);
        skyBoxMaterial = pSource.skyBoxMaterial;
        m_ZoneParticleTexture = pSource.m_ZoneParticleTexture;
        m_ZoneParticles = pSource.m_ZoneParticles;
        cameraClearColor = pSource.cameraClearColor;
        bloomThreshold = pSource.bloomThreshold;
        bloomIntensity = pSource.bloomIntensity;
        BloomCurve = pSource.BloomCurve;
        bloomTime = pSource.bloomTime;
        m_Music = pSource.m_Music;
        m_Ambient = pSource.m_Ambient;
    }
    
    /// <summary>
    /// Writes a blend of start and end into this instance: t drives fog, tint, background and clear
    /// color, and bloomT drives bloom alone. Fields not handled here, such as fogActive, music and
    /// particles, keep whatever this instance already held. useHSBColorLerp picks HSB over RGB
    /// interpolation for colors.
    /// </summary>
    public void Lerp(EffectsState start, EffectsState end, float t, float bloomT, bool useHSBColorLerp)
    {
		// fog
        fogColor = LerpColour(start.fogColor, end.fogColor, t, useHSBColorLerp);
        fogDensity = Mathf.Lerp(start.fogDensity, end.fogDensity, t);
        fogStart = Mathf.Lerp(start.fogStart, end.fogStart, t);
        fogEnd = Mathf.Lerp(start.fogEnd, end.fogEnd, t);

        fog2Color = LerpColour(start.fog2Color, end.fog2Color, t, useHSBColorLerp);
        fog2Density = Mathf.Lerp(start.fog2Density, end.fog2Density, t);
        fog2Start = Mathf.Lerp(start.fog2Start, end.fog2Start, t);
        fog2End = Mathf.Lerp(start.fog2End, end.fog2End, t);

        // char tint
        characterTint = LerpColour(start.characterTint, end.characterTint, Mathf.Clamp01(t-0.8f)/0.2f, true);

        // copy skybox mode
        if (start.backgroundMode == eBackground.SkyQuad || end.backgroundMode == eBackground.SkyQuad)
            backgroundMode = eBackground.SkyQuad;
        else if( t == 1.0f )
            backgroundMode = end.backgroundMode;
        else
            backgroundMode = start.backgroundMode;

        // lerp gradients if need be.
        if (start.backgroundMode == eBackground.SkyQuad && end.backgroundMode == eBackground.SkyQuad)
            skyQuadGradient = Lerp(start.skyQuadGradient, end.skyQuadGradient, t, useHSBColorLerp);
        else if (start.backgroundMode == eBackground.SkyQuad)
            skyQuadGradient = GradientCopy(start.skyQuadGradient);
        else if (end.backgroundMode == eBackground.SkyQuad)
            skyQuadGradient = GradientCopy(end.skyQuadGradient);

        // clear background
        cameraClearColor = LerpColour(start.cameraClearColor, end.cameraClearColor, t, useHSBColorLerp);

        // others
        bloomThreshold = Mathf.Lerp(start.bloomThreshold, end.bloomThreshold, bloomT);
        bloomIntensity = Mathf.Lerp(start.bloomIntensity, end.bloomIntensity, bloomT);
    }

    /// <summary>
    /// Pushes the current field values into the scene, so call it after Lerp or CopyFrom has filled
    /// them. It reads CameraController.Instance and PerformanceDetector.Instance, so both must
    /// exist.
    /// </summary>
    public void ApplyLerped( GameObject pSkyCameraRoot, Skybox pSkybox, BloomOptimized pBloomTarget, Texture2D pGradientTexture )
    {
        // Fog and Fog2
        HugoCurvedWorldController curvedWorldController = CameraController.Instance.CurvedWorldController;

        curvedWorldController.enableFog = fogActive;
        curvedWorldController.enableFog = fogActive;



        // Fog
        curvedWorldController._V_CW_Fog_Color_GLOBAL = fogColor;
        curvedWorldController._V_CW_Fog_Density_GLOBAL = fogDensity;
        curvedWorldController._V_CW_Fog_Start_GLOBAL = fogStart;
        curvedWorldController._V_CW_Fog_End_GLOBAL = fogEnd;

        // Fog 2
        curvedWorldController._Fog_2_Color_GLOBAL = fog2Color;
        curvedWorldController._Fog_2_Density_GLOBAL = fog2Density;
        curvedWorldController._Fog_2_Start_GLOBAL = fog2Start;
        curvedWorldController._Fog_2_End_GLOBAL = fog2End;

        // Called after all eight assignments so the shader update sees the full set of new fog
        // values.
        curvedWorldController.UpdateShaderValues();

        // Render settings fog
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogDensity = fogDensity;
        RenderSettings.fogStartDistance = fogStart;
        RenderSettings.fogEndDistance = fogEnd;

        // Camera BG color
        CameraController.Instance.mainCamera.backgroundColor = cameraClearColor;


        // bloom
       
        if (pBloomTarget != null)
        {
            // Bloom is enabled and driven only at the HIGH performance level. At any other level
            // the component is disabled, and its threshold and intensity are left as they were.
            if (PerformanceDetector.Instance.performanceLevel == PerformanceDetector.PerformanceLevel.HIGH)
            {
                pBloomTarget.enabled = true;

                pBloomTarget.threshold = bloomThreshold;
                pBloomTarget.intensity = bloomIntensity;
            }
            else
            {
                pBloomTarget.enabled = false;
            }
        }

        ApplySkybox(pSkyCameraRoot, pSkybox, pGradientTexture );
    }

    /// <summary>
    /// When particles are on, the system's GameObject is reactivated and the renderer's main
    /// texture swapped before Play. When off, only Stop is called and the object stays active.
    /// Nothing happens if EffectsManager has no particle system.
    /// </summary>
    public void ApplyZoneParticles()
    {
        if (EffectsManager.Instance.m_ZoneParticleSystem != null )
        {
            if (m_ZoneParticles)
            {
				EffectsManager.Instance.m_ZoneParticleSystem.gameObject.SetActive(true);
                EffectsManager.Instance.m_ZoneParticleRenderer.material.mainTexture = m_ZoneParticleTexture;
                EffectsManager.Instance.m_ZoneParticleSystem.Play();
            }
            else
            {
                EffectsManager.Instance.m_ZoneParticleSystem.Stop();
            }
        }
    }

    /// <summary>
    /// The gradient texture is rebaked on every call regardless of mode, so both pGradientTexture
    /// and skyQuadGradient need to be non-null here.
    /// </summary>
    public void ApplySkybox(GameObject pSkyCameraRoot, Skybox pSkybox, Texture2D pGradientTexture)
    {
        // gradient render exec
        SetGradientTexture(pGradientTexture, skyQuadGradient, kGradientTextureHeight );

        // choose background mode.
        switch (backgroundMode)
        {
            // SkyQuad clears to a solid color with the gradient object as backdrop. SkyCamera
            // clears depth only, keeping the color already in the buffer.
            case eBackground.SkyQuad:
                CameraController.Instance.mainCamera.clearFlags = CameraClearFlags.SolidColor;
                break;

            case eBackground.SkyBox:
                CameraController.Instance.mainCamera.clearFlags = CameraClearFlags.Skybox;
                break;

            case eBackground.SkyCamera:
                CameraController.Instance.mainCamera.clearFlags = CameraClearFlags.Depth;
                break;
        }

        // The sky camera root is active only for SkyCamera and the gradient object only for
        // SkyQuad; for SkyBox both are off.
        pSkyCameraRoot.SetActive( backgroundMode == eBackground.SkyCamera );
        CameraController.Instance.mainCameraSkyGradient.SetActive( backgroundMode == eBackground.SkyQuad );
        if (pSkybox != null)
        {
            pSkybox.enabled = true;
            pSkybox.material = (pSkybox.enabled) ? skyBoxMaterial : null;
        }
    }

    /// <summary>
    /// Copy a gradient to a new gradient.
    /// </summary>
    public static Gradient GradientCopy( Gradient source )
    {
        Gradient gradient = new Gradient();
        // The key arrays read from the source are set on a fresh Gradient, so the copy is a
        // separate object from the source.
        gradient.SetKeys(source.colorKeys, source.alphaKeys);
        return gradient;
    }

    /// <summary>
    /// Returns copies when t is at or beyond either end. In between it resamples both gradients at
    /// the eight times i/7 (0, 0.143, ..., 1) and blends each pair, so the result has eight keys
    /// whatever the sources held.
    /// </summary>
    static Gradient Lerp(Gradient start, Gradient end, float t, bool useHSBColorLerp)
    {
        if (t <= 0f)
            return GradientCopy(start);
        else if (t >= 1f)
            return GradientCopy(end);

        GradientColorKey[] keys = new GradientColorKey[kGradient_MaxKeys];
        GradientAlphaKey[] alphas = new GradientAlphaKey[kGradient_MaxKeys];
        for (int i = 0; i < kGradient_MaxKeys; i++)
        {
            float time = i / (kGradient_MaxKeys - 1.0f); // 0 to 1
            // Storing into Color32 rounds each channel to a byte, so key colors and alphas are
            // quantized to steps of 1/255.
            Color32 colour = LerpColour(start.Evaluate(time), end.Evaluate(time), t, useHSBColorLerp);
            keys[i] = new GradientColorKey(colour, time);
            alphas[i] = new GradientAlphaKey(colour.a / 255f, time);
        }

        Gradient gradient = new Gradient();
        gradient.SetKeys(keys, alphas);
        return gradient;
    }

    /// <summary>
    /// Endpoints are tested with Mathf.Approximately. Anywhere in between, the result is true if
    /// either side is true; for example, false to true at t 0.5 gives true.
    /// </summary>
    static bool Lerp(bool start, bool end, float t)
    {
        if (Mathf.Approximately(t, 0f))
            return start;
        else if (Mathf.Approximately(t, 1f))
            return end;

        return start || end;
    }

    /// <summary>
    /// Returns start for every t except one approximately equal to 1, where it returns end.
    /// </summary>
    static string Lerp( string start, string end, float t)
    {
        if (Mathf.Approximately(t, 0f))
            return start;
        else if (Mathf.Approximately(t, 1f))
            return end;

        return start;
    }

    /// <summary>
    /// The HSB path converts both colors to HSBColor, blends there and converts back; otherwise it
    /// uses plain RGB Color.Lerp.
    /// </summary>
    public static Color LerpColour(Color start, Color end, float t, bool useHSBColorLerp)
    {
        if (useHSBColorLerp)
            return HSBColor.ToColor(HSBColor.Lerp(new HSBColor(start), new HSBColor(end), t));
        else
            return Color.Lerp(start, end, t);
    }

    /// <summary>
    /// Fills a one-pixel-wide column in which row i samples the gradient at 1 - i/(n-1). With 32
    /// rows, row 0 gets time 1 and row 31 gets time 0. Because SetPixels fills rows from the
    /// bottom, gradient time 0 ends up at the top of the texture.
    /// </summary>
    static void SetGradientTexture( Texture2D pTexture, Gradient pGradient, int pDimensions)
    {
        Color[] colors = new Color[pDimensions];
        // Resizes only when the size differs, so repeated calls reuse the existing texture.
        if (pTexture.height != pDimensions || pTexture.width != 1)
            pTexture.Resize(1, pDimensions);

        for (int i = 0; i < pDimensions; i++)
            colors[i] = pGradient.Evaluate(1f - (i / (pDimensions - 1f)));

        pTexture.SetPixels(colors);
        // Apply(false) uploads the pixels without recalculating mipmaps.
        pTexture.Apply(false);    
    }
}

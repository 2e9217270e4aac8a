/*
 * Extends the Curved World global controller with a second fog level, an extra camera bend offset,
 * wind, a fog gradient scaled by camera height, and a high-quality shader keyword, all pushed as
 * global shader values. Start sends the fog and bend values once. LateUpdate resends the bend
 * offset only when it changes, and every frame it sets the keyword state, wind, gradient texture
 * and gradient scale. After performance detection, the threshold decides the keyword and registers
 * a debug toggle that can change it.
 */
using UnityEngine;

using VacuumShaders.CurvedWorld;

public class HugoCurvedWorldController : CurvedWorld_GlobalController
{
    /// <summary>
    /// Casts the base singleton, so it only works when the scene's global controller is this
    /// subclass.
    /// </summary>
    public new static HugoCurvedWorldController get //Singleton (Script is in every scene)
    {
        get { return (HugoCurvedWorldController)CurvedWorld_GlobalController.get; }
    }


    /// <summary>
    /// Hides the base member and exposes the base _V_CW_Camera_Bend_Offset_GLOBAL through a float
    /// cast.
    /// </summary>
    public new float _V_CW_Y_Camera_Bend_Offset_GLOBAL //Bend Camera Offset
    {
        get { return (float)_V_CW_Camera_Bend_Offset_GLOBAL; }
        set { _V_CW_Camera_Bend_Offset_GLOBAL = value; }
    }

    public const bool SkyGradientEnabled = true; //Used to enable Sky Gradient on Skybox (Called from 'Curved_World_Controller')

    /// <summary>
    /// The second-level fog values reach shaders only through UpdateShaderValues, so changing them
    /// later needs another call to it.
    /// </summary>
    [HideInInspector]
    public Color _Fog_2_Color_GLOBAL;  //Fog Second Level Color
    [HideInInspector]
    public float _Fog_2_Density_GLOBAL;//Fog Second Level Amount
    [HideInInspector]
    public float _Fog_2_Start_GLOBAL;  //Fog Second Level Start Distance
    [HideInInspector]
    public float _Fog_2_End_GLOBAL;//Fog Second Level End Distance

    [SerializeField]
    public float _V_CW_X_Camera_Bend_Offset_GLOBAL = 0; //Bend Camera Offset

    /// <summary>
    /// The last bend offset sent from LateUpdate, compared each frame so the global is written only
    /// when the value changes.
    /// </summary>
    private float _V_CW_Camera_Bend_Offset_current2; //Store X Camera Bend Offset globaly

    int V_CW_Y_CAMERA_BEND_OFFSET_GLOBAL_ID = 0;


    [HideInInspector]
    public Vector3 WindDisplacement = Vector3.zero; //Global Wind direction

    public Texture2D FogGradientTexture; //Used to display fog spread on far terrain
    [Range(-1, 1)]
    public float FogGradientOffset;

    public float FogGradientOffsetCameraYScale;

    [SerializeField]
    private CameraController p_MainCamera;

    // High Quality Shaders
    public bool HighQualityShader = false;
    /// <summary>
    /// -1 means no debug toggle is registered yet.
    /// </summary>
    int toggleId_CurvedWorldHighQuality = -1;

    [SerializeField]
    PerformanceThresholdData highQualityThreshold;

    // Use this for initialization
    void Start()
    {
        LoadIDs();
        UpdateShaderValues();

        HighQualityShader = false;
        // Only in play mode does the detection callback set quality and register the toggle.
        if (Application.isPlaying)
            PerformanceDetector.Instance.onDetectionComplete += () =>
            {
                // High quality is on unless the device falls below highQualityThreshold.
                HighQualityShader = !highQualityThreshold.IsBelowThreshold();
                toggleId_CurvedWorldHighQuality = MoonBug.AddToggle(-1, "HiQual Shader: " + (HighQualityShader ? "On" : "Off"), HighQualityShader, MoonBugToggleHighQuality);
            };
    }

    private void MoonBugToggleHighQuality(bool pEnabled)
    {
        HighQualityShader = pEnabled;
        // The toggle is removed and re-added so its label shows the new state.
        if (toggleId_CurvedWorldHighQuality != -1)
            MoonBug.RemoveToggle(toggleId_CurvedWorldHighQuality);
        toggleId_CurvedWorldHighQuality = MoonBug.AddToggle(-1, "HiQual Shader: " + (HighQualityShader ? "On" : "Off"), HighQualityShader, MoonBugToggleHighQuality);
    }

    void LoadIDs()
    {
        // The property ID is cached once and is written with _V_CW_X_Camera_Bend_Offset_GLOBAL
        // both here and in LateUpdate.
        V_CW_Y_CAMERA_BEND_OFFSET_GLOBAL_ID = Shader.PropertyToID("_V_CW_Camera_Bend_Offset_GLOBAL2");
    }

    //Will update all values related to effect
    public void UpdateShaderValues()
    {
        Shader.SetGlobalColor("HCW_FOG2_COLOR", _Fog_2_Color_GLOBAL);
        Shader.SetGlobalFloat("HCW_FOG2_DENSITY", _Fog_2_Density_GLOBAL);

        Shader.SetGlobalFloat("HCW_FOG2_START", _Fog_2_Start_GLOBAL);
        Shader.SetGlobalFloat("HCW_FOG2_END", _Fog_2_End_GLOBAL);

        Shader.SetGlobalFloat(V_CW_Y_CAMERA_BEND_OFFSET_GLOBAL_ID, _V_CW_X_Camera_Bend_Offset_GLOBAL);
    }

    public void LateUpdate()
    {
        //Check if X Bend Amount Changed
        if (_V_CW_X_Camera_Bend_Offset_GLOBAL != _V_CW_Camera_Bend_Offset_current2)
        {
            _V_CW_Camera_Bend_Offset_current2 = _V_CW_X_Camera_Bend_Offset_GLOBAL;
            Shader.SetGlobalFloat(V_CW_Y_CAMERA_BEND_OFFSET_GLOBAL_ID, _V_CW_Camera_Bend_Offset_current2);
        }

        // Update shader value
        if (HighQualityShader != Shader.IsKeywordEnabled("V_CW_HIGH_QUALITY"))
            if (HighQualityShader)
                Shader.EnableKeyword("V_CW_HIGH_QUALITY");
            else
                Shader.DisableKeyword("V_CW_HIGH_QUALITY");

        //wind displacement is in world space
        Vector3 windDisplacementTransformed = Quaternion.Inverse(p_MainCamera.mainCamera.transform.rotation) * WindDisplacement;

        Shader.SetGlobalVector("WindDisplacement", WindDisplacement);

        Shader.SetGlobalTexture("CW_GLOBAL_FOGGRADIENT_TEXTURE", FogGradientTexture);

        // The camera height is normalised between camMinHeight and camMaxHeight and clamped before
        // lerping; with the defaults, height 12.5 gives t 0.5 and scale 0.75, below 5 gives 0.5,
        // and above 20 gives 1.
        camHeightT = ((p_MainCamera.mainCamera.transform.position.y - camMinHeight) / (camMaxHeight - camMinHeight));
        fogGradientScale = Mathf.Lerp(fogGradientMin, fogGradientMax, Mathf.Clamp01(camHeightT));

        Shader.SetGlobalFloat("CW_GLOBAL_FOGGRADIENT_SCALE", fogGradientScale);
    }

    /// <summary>
    /// Serialized so the last computed t and scale show in the inspector.
    /// </summary>
    [SerializeField]
    float camHeightT;
    [SerializeField]
    float fogGradientScale;

    public float camMinHeight = 5.0f;
    public float camMaxHeight = 20.0f;
    public float fogGradientMin = 0.5f;
    public float fogGradientMax = 1.0f;
}

/*
 * Drives a character's outfit and animated face. ChangeItem loads an outfit prefab asynchronously
 * from an asset bundle. CreateCharacter instantiates it under the mesh transform, rebinds its
 * skinned mesh to the bones gathered in Awake, puts a per-handler face material in slot 1 and
 * releases the bundle a frame later. Each LateUpdate reads eye and mouth indices from the face
 * bone's local scale and adds random blinking. When the shown indices change, it redraws the face,
 * eye and mouth textures through a UV reference object into a render texture that the face
 * material displays. Idle twitches are scheduled with Invoke and drawn from a shuffle bag.
 */
using System;
using BrivaRo;
using BrivaRo.LorraNor;
using UnityEngine;

public class CharacterHandler : MonoBehaviour
{
    public Texture2D m_Face;
    public Texture2D[] m_EyeTexture;
    public Texture2D[] m_MouthTexture;
    /// <summary>
    /// Resolved through CharacterManager.FindUVRefrence in Start; the object found is active only
    /// while RenderAvatar draws.
    /// </summary>
    public string m_UVRefrenceName = string.Empty;

    /// <summary>
    /// A blink lasts between m_EyesBlinkMin and m_EyesBlinkMax seconds, and eyes stay open between
    /// m_EyesOpenMin and m_EyesOpenMax seconds.
    /// </summary>
    public float m_EyesBlinkMin;
    public float m_EyesBlinkMax;
    public float m_EyesOpenMin;
    public float m_EyesOpenMax;

    public SkinnedMeshRenderer m_SkinnedMeshRenderer;

    [Header("- Bone Transforms -")]
    public Transform m_ShadowBoneTransform;
    public Transform m_FaceBoneTransform;
    public Transform m_HeadBoneTransform;
    public Transform m_MeshTransform;
    public Transform m_RootBoneTransform;

    [Header("- Materials -")]
    public Material m_FaceMaterial;
    public Material[] m_SegmentMaterial;

    [Header("- Animation -")]
    public AnimationManager m_AnimationManager;

    private string m_Name = string.Empty;
    private string m_OutfitName = string.Empty;
    private string m_LoadedOutfitName = string.Empty;
    private int m_CurrentMouthIndex;
    private int m_CurrentEyeIndex;
    /// <summary>
    /// Pending indices read from the face bone, with -1 meaning nothing pending; the Old values
    /// keep the last applied index so a finished blink can restore it.
    /// </summary>
    private int m_MouthIndex = -1;
    private int m_OldMouthIndex = -1;
    private int m_EyeIndex = -1;
    private int m_OldEyeIndex = -1;
    private bool m_Blink;
    private float m_BlinkTimer;
    /// <summary>
    /// Requests a face redraw; LateUpdate consumes it through RenderAvatar, which clears it.
    /// </summary>
    private bool m_RenderAvatar;
    private bool m_StoreRenderAvatar;
    private bool m_FaceChangeEnabled = true;
    private Vector3 m_OldFaceBoneScale = Vector3.zero;
    private RenderTexture m_RenderTexture;
    private GameObject m_UVRefrence;
    private GameObject m_ClothingObject;
    private Transform[] m_BoneList;
    public ShuffleBag<string> m_OutfitTwitchAnimations;
    private TwitchInfo m_CurrentTwitch;
    private CharacterCallback m_Callback;

    public delegate void CharacterCallback(CharacterHandler lCharacter, bool lSuccess);

    protected bool m_Loaded;
    protected Vector3 m_ShadowPos = Vector3.zero;

    private GameObject m_AssetBundle;
    private string m_AssetBundleName;

    private Material m_FaceMaterialInstance;

    public Transform HeadBoneTransform
    {
        get { return m_HeadBoneTransform; }
    }

    public string CharacterName
    {
        get { return m_Name; }
        set { m_Name = value; }
    }

    /// <summary>
    /// Hugolina is tested first because it also starts with hugo, so "Hugolina_A" gives 1 and
    /// "Hugo_B" gives 0.
    /// </summary>
    public int CharacterIndex
    {
        get
        {
            if (m_Name.ToLower().StartsWith("hugolina"))
            {
                return 1;
            }

            if (m_Name.ToLower().StartsWith("hugo"))
            {
                return 0;
            }

            return 0;
        }
    }

    public AnimationManager CharacterAnimationManager
    {
        get { return m_AnimationManager; }
        set { m_AnimationManager = value; }
    }

    public bool Loaded
    {
        get { return m_Loaded; }
    }

    /// <summary>
    /// 1 once CreateCharacter has run, 0 when no load is in progress, otherwise the bundle
    /// manager's progress for the outfit.
    /// </summary>
    public float Progress
    {
        get
        {
            if (m_Loaded)
            {
                return 1;
            }

            if (m_AssetBundleName == null)
            {
                return 0;
            }

            return AssetBundleManager.Instance.GetLoadingProgress(m_AssetBundleName);
        }
    }

    public virtual void Awake()
    {
        // Builds m_BoneList in OutfitItem.bones order by matching names against every transform
        // under the root bone. The first match wins, and unmatched names stay null.
        // CreateCharacter gives this list to each loaded skinned mesh, so its order must follow
        // the outfit's bones.
        OutfitItem lOutfitItem = GetComponent<OutfitItem>();
        if (lOutfitItem != null)
        {
            var lTransforms = m_RootBoneTransform.GetComponentsInChildren<Transform>();
            m_BoneList = new Transform[lOutfitItem.bones.Length];
            for (int i = 0; i < m_BoneList.Length; i++)
            {
                for (int j = 0; j < lTransforms.Length; j++)
                {
                    if (lTransforms[j].name == lOutfitItem.bones[i])
                    {
                        m_BoneList[i] = lTransforms[j];
                        break;
                    }
                }
            }
        }
    }

    public virtual void Start()
    {
        // LOW gets a 256x256 face texture and the other levels 512x512, all with a 16-bit depth
        // buffer.
        switch (PerformanceDetector.Instance.performanceLevel)
        {
            case PerformanceDetector.PerformanceLevel.HIGH:
                m_RenderTexture = new RenderTexture(512, 512, 16);
                break;

            case PerformanceDetector.PerformanceLevel.MEDIUM:
                m_RenderTexture = new RenderTexture(512, 512, 16);
                break;

            case PerformanceDetector.PerformanceLevel.LOW:
                m_RenderTexture = new RenderTexture(256, 256, 16);
                break;

            case PerformanceDetector.PerformanceLevel.UNKNOWN:
                m_RenderTexture = new RenderTexture(512, 512, 16);
                break;
        }

        m_RenderTexture.Create();
        m_RenderTexture.name = "Avatar Render Texture";

        // Unless the bone's scale is itself near 10, the first DetectFaceChange sees a change and
        // takes the starting indices from the bone.
        m_OldFaceBoneScale = Vector3.one * 10f;

        DetectFaceChange();

        m_RenderAvatar = true;

        m_Blink = false;

        m_BlinkTimer = UnityEngine.Random.Range(m_EyesOpenMin, m_EyesOpenMax);

        m_OldMouthIndex = 0;

        ResetShadow();

        m_UVRefrence = CharacterManager.Instance.FindUVRefrence(m_UVRefrenceName);

        m_AnimationManager.PreLoadAnimation();

        UpdateManterials();
    }

    public virtual void LateUpdate()
    {
        // Face reading, including blink timing, pauses while the face bone is inactive or the mesh
        // is off-screen, but a requested redraw still happens below.
        if (m_FaceBoneTransform.gameObject.activeInHierarchy)
        {
            if (m_SkinnedMeshRenderer != null)
            {
                if (m_SkinnedMeshRenderer.isVisible)
                {
                    DetectFaceChange();
                }
            }
        }

        if (m_RenderAvatar || m_StoreRenderAvatar)
        {
            RenderAvatar();
            if (m_StoreRenderAvatar)
            {
                m_StoreRenderAvatar = false;
                StoreRenderTexture();
            }
        }
    }

    public virtual void OnDestroy()
    {
        Unload();

        if (m_RenderTexture != null)
        {
            Destroy(m_RenderTexture);
        }

        if (m_FaceMaterialInstance != null)
        {
            Destroy(m_FaceMaterialInstance);
        }

        UnloadCharacter_Invoke();
    }

    /// <summary>
    /// Frees the mesh, first material and its texture only when the loaded outfit is neither the
    /// current nor the opposite outfit CharacterManager reports.
    /// </summary>
    void Unload()
    {
        if (m_SkinnedMeshRenderer != null && m_SkinnedMeshRenderer.sharedMaterials != null)
        {
            if (m_LoadedOutfitName != CharacterManager.Instance.CurrentOutfit && m_LoadedOutfitName != CharacterManager.Instance.OppositOutfit)
            {
                Resources.UnloadAsset(m_SkinnedMeshRenderer.sharedMesh);
                Resources.UnloadAsset(m_SkinnedMeshRenderer.sharedMaterials[0].mainTexture);
                Resources.UnloadAsset(m_SkinnedMeshRenderer.sharedMaterials[0]);
            }
        }
    }

    public virtual void OnApplicationFocus(bool lState)
    {
        if (lState)
        {
            m_RenderAvatar = true;
        }
    }

    public virtual void OnApplicationPause(bool lState)
    {
        if (lState)
        {
            m_RenderAvatar = true;
        }
    }

    /// <summary>
    /// Eye index comes from the face bone's local scale z, and mouth index from y, computed as
    /// round(abs(scale) x 10) - 1 and clamped to the texture arrays. For example, z = 0.3 gives 2,
    /// and z = 0.04 gives -1, which clamps to 0. A changed scale only sets a pending index. It is
    /// applied, with a redraw, on a later frame whose scale moved less than 0.01.
    /// </summary>
    public virtual void DetectFaceChange()
    {
        if (m_FaceBoneTransform != null)
        {
            m_BlinkTimer -= Time.deltaTime;
            // The timer alternates blink and open phases; entering a blink shows eye texture 0 at
            // once.
            if (m_BlinkTimer <= 0)
            {
                m_Blink = !m_Blink;
                if (m_Blink)
                {
                    m_BlinkTimer = UnityEngine.Random.Range(m_EyesBlinkMin, m_EyesBlinkMax);

                    if (m_CurrentEyeIndex != 0)
                    {
                        m_CurrentEyeIndex = 0;
                        m_RenderAvatar = true;
                    }
                }
                else
                {
                    m_BlinkTimer = UnityEngine.Random.Range(m_EyesOpenMin, m_EyesOpenMax);

                    // With nothing pending, the last eye index is re-queued so the next steady
                    // frame restores the open eyes.
                    if (m_EyeIndex < 0)
                    {
                        m_EyeIndex = m_OldEyeIndex;
                    }
                }
            }

            if (Mathf.Abs(m_OldFaceBoneScale.z - m_FaceBoneTransform.localScale.z) >= 0.01f)
            {
                m_EyeIndex = Mathf.Clamp(Mathf.RoundToInt(Mathf.Abs(m_FaceBoneTransform.localScale.z*10))-1, 0, m_EyeTexture.Length-1);
            }
            else if (!m_Blink)
            {
                if (m_EyeIndex >= 0)
                {
                    m_EyeIndex = Mathf.Clamp(m_EyeIndex, 0, m_EyeTexture.Length - 1);

                    if (m_CurrentEyeIndex != m_EyeIndex)
                    {
                        m_RenderAvatar = true;
                    }

                    m_CurrentEyeIndex = m_OldEyeIndex = m_EyeIndex;
                    m_EyeIndex = -1;
                }
            }

            if (Mathf.Abs(m_OldFaceBoneScale.y - m_FaceBoneTransform.localScale.y) >= 0.01f)
            {
                m_MouthIndex = Mathf.Clamp(Mathf.RoundToInt(Mathf.Abs(m_FaceBoneTransform.localScale.y * 10)) -1 , 0, m_MouthTexture.Length-1);
            }
            else if (m_MouthIndex >= 0)
            {

                m_MouthIndex = Mathf.Clamp(m_MouthIndex, 0, m_MouthTexture.Length - 1);

                if (m_CurrentMouthIndex != m_MouthIndex)
                {
                    m_RenderAvatar = true;
                }

                m_CurrentMouthIndex = m_OldMouthIndex = m_MouthIndex;
                m_MouthIndex = -1;
            }

            m_OldFaceBoneScale = m_FaceBoneTransform.localScale;
        }
    }

    /// <summary>
    /// Face, eye and mouth textures go to segment materials 3, 1 and 2, then
    /// CharacterManager.FaceRender draws into m_RenderTexture while the UV reference is active.
    /// Without a UV reference the flag is still cleared.
    /// </summary>
    public void RenderAvatar()
    {
        m_RenderAvatar = false;

        m_RenderTexture.DiscardContents();

        if (m_UVRefrence != null)
        {
            m_SegmentMaterial[3].mainTexture = m_Face;
            m_SegmentMaterial[1].mainTexture = m_EyeTexture[m_CurrentEyeIndex];
            m_SegmentMaterial[2].mainTexture = m_MouthTexture[m_CurrentMouthIndex];

            m_UVRefrence.SetActive(true);
            CharacterManager.Instance.FaceRender(m_RenderTexture);
            m_UVRefrence.SetActive(false);
        }
    }

    /// <summary>
    /// Queues eye 1 and mouth 0 as pending, ends any blink, sets the next blink for one second
    /// ahead and forces a redraw.
    /// </summary>
    public void ResetFace()
    {
        m_BlinkTimer = 1f;
        m_Blink = false;

        m_OldEyeIndex = m_EyeIndex = 1;
        m_OldMouthIndex = m_MouthIndex = 0;

        m_RenderAvatar = true;
    }

    void StoreRenderTexture()
    {
    }

    void ChangeFace(Vector3 lScale)
    {
        m_EyeIndex = Mathf.Clamp(Mathf.RoundToInt(lScale.z * 10) - 1, 0, m_EyeTexture.Length - 1);
        m_MouthIndex = Mathf.Clamp(Mathf.RoundToInt(lScale.y * 10) - 1, 0, m_MouthTexture.Length - 1);
        
        m_OldFaceBoneScale = lScale;
    }

    /// <summary>
    /// Shows the floor unrotated and takes the runner transform's position as the shadow position.
    /// </summary>
    public void ResetShadow()
    {
        HugoController.Instance.m_FloorTransform.gameObject.SetActive(true);
        HugoController.Instance.m_FloorTransform.rotation = Quaternion.identity;

        m_ShadowPos = HugoController.Instance.m_HugoTransform.position;
    }

    public void CharacterAdditiveColour(Color lColor)
    {
        if (m_SkinnedMeshRenderer != null)
        {
            // Renderer.materials gives this renderer its own material copies, so other renderers
            // sharing the material are unaffected.
            for (int i = 0; i < m_SkinnedMeshRenderer.materials.Length; i++)
            {
                m_SkinnedMeshRenderer.materials[i].SetColor("_FFAddativeColor", lColor);
            }
        }
    }

    public void CharacterTint(Color lColor)
    {
        if (m_SkinnedMeshRenderer != null)
        {
            for (int i = 0; i < m_SkinnedMeshRenderer.materials.Length; i++)
            {
                m_SkinnedMeshRenderer.materials[i].color = lColor;
            }
        }
    }

    /// <summary>
    /// A null callback keeps one already waiting. A load starts only without clothing or for a
    /// different name, and finishes in OnItemLoadComplete.
    /// </summary>
    public void ChangeItem(string lName, CharacterCallback lCallback = null)
    {
        if (lCallback != null)
        {
            m_Callback = lCallback;
        }
        
        if (m_ClothingObject == null || m_OutfitName != lName)
        {
            m_OutfitName = lName;

            m_Loaded = false;

            m_AssetBundleName = m_OutfitName;
            AssetBundleManager.Instance.LoadAssetAsync(m_OutfitName, "outfit", typeof(GameObject), 1, OnItemLoadComplete);
        }
    }

    /// <summary>
    /// Failure is reported when the operation is not an asset load or the bundle is missing, and
    /// that bundle is unloaded. On success the prefab waits in m_AssetBundle. It is instantiated
    /// here only when no callback is waiting, and otherwise stays until CreateCharacter is called.
    /// </summary>
    protected virtual void OnItemLoadComplete(AssetBundleLoadedArgs obj)
    {
        var lCompleted = false;

        var lLoadAssetOp = obj.operation as AssetBundleLoadAssetOperation;
        if (lLoadAssetOp != null)
        {
            if (obj.loadedBundle == null)
            {
                var lError = AssetBundleManager.Instance.GetDownloadError(obj.bundleName);

                Debug.LogError("OnItemLoadComplete = " + lError);

                AssetBundleManager.Instance.UnloadAssetBundle(m_OutfitName);
            }
            else
            {
                lCompleted = true;

                m_AssetBundle = lLoadAssetOp.GetAsset<GameObject>();

                if (m_Callback == null)
                {
                    CreateCharacter(true);
                }
            }
        }

        DoCallback(lCompleted);
    }

    /// <summary>
    /// Clearing after the call makes each ChangeItem callback fire at most once.
    /// </summary>
    void DoCallback(bool lSuccess)
    {
        if (m_Callback != null)
        {
            m_Callback(this, lSuccess);
            m_Callback = null;
        }
    }

    /// <summary>
    /// Does nothing without a loaded prefab. A previous outfit is released first, and m_AssetBundle
    /// is cleared afterwards, so a repeat call without a new load is a no-op.
    /// </summary>
    public void CreateCharacter(bool lShow = true)
    {
        if (m_AssetBundle != null)
        {
            if (m_ClothingObject != null)
            {
                Unload();
                Destroy(m_ClothingObject);
                m_ClothingObject = null;
            }

            m_ClothingObject = Instantiate(m_AssetBundle);

            if (m_MeshTransform != null && m_ClothingObject != null)
            {
                Generic.ObjectAttach(m_ClothingObject.transform, m_MeshTransform);
                Generic.ForceLayer(m_ClothingObject, m_MeshTransform.gameObject.layer);

                m_SkinnedMeshRenderer = m_ClothingObject.GetComponentInChildren<SkinnedMeshRenderer>();
                if (m_SkinnedMeshRenderer != null)
                {
                    // The outfit mesh is driven by this character's rig, using its root bone and
                    // the bone list from Awake.
                    m_SkinnedMeshRenderer.rootBone = m_RootBoneTransform;
                    m_SkinnedMeshRenderer.bones = m_BoneList;
                    UpdateManterials();
                }

                Show(lShow);
            }

            m_Loaded = true;
            m_AssetBundle = null;
            m_AssetBundleName = null;
            m_LoadedOutfitName = m_OutfitName;

            // The bundle is released a frame later, which also clears m_OutfitName, so a later
            // ChangeItem with the same name loads it again.
            this.InvokeFrameFF("UnloadCharacter_Invoke", 1);
        }
    }

    public void UnloadCharacter_Invoke()
    {
        if (!string.IsNullOrEmpty(m_OutfitName))
        {
            AssetBundleManager.Instance.UnloadAssetBundle(m_OutfitName);
            m_OutfitName = string.Empty;
        }
    }

    public Transform GetBone(string lBonePath)
    {
        return transform.FindChild(lBonePath);
    }

    /// <summary>
    /// Expects at least two material slots. Slot 1 becomes one face material per handler showing
    /// m_RenderTexture, which is created once and reused for later outfits.
    /// </summary>
    void UpdateManterials()
    {
        if (m_SkinnedMeshRenderer != null)
        {
            var mats = m_SkinnedMeshRenderer.sharedMaterials;

            mats[0].name = mats[0].name + " " + Time.realtimeSinceStartup;

            if (m_FaceMaterialInstance == null)
            {
                m_FaceMaterialInstance = new Material(m_FaceMaterial);
                m_FaceMaterialInstance.mainTexture = m_RenderTexture;
            }

            m_FaceMaterialInstance.name = m_FaceMaterial.name + " " + Time.realtimeSinceStartup;
            
            mats[1] = m_FaceMaterialInstance;
            
            m_SkinnedMeshRenderer.sharedMaterials = mats;
        }
    }

    public void Show(bool lShow)
    {
        if (m_MeshTransform != null)
        {
            m_MeshTransform.gameObject.SetActive(lShow);
        }
    }

    /// <summary>
    /// Begin the Twitch Animation
    /// </summary>
    public void Begin_Twitch(TwitchInfo lTwitchInfo)
    {
        m_CurrentTwitch = lTwitchInfo;
        // Twitch names come from a shuffle bag over the twitch list, and the first check waits a
        // random time from the TwitchInfo.
        m_OutfitTwitchAnimations = new ShuffleBag<string>(m_CurrentTwitch.m_TwitchList);
        Invoke("TwitchInvoke", m_CurrentTwitch.RandomTIme());
    }

    /// <summary>
    /// End the Twitch Animation
    /// </summary>
    public void End_Twitch()
    {
        CancelInvoke("TwitchInvoke");
        m_OutfitTwitchAnimations = null;
        m_CurrentTwitch = null;
    }

    /// <summary>
    /// Twitch Trigger
    /// </summary>
    void TwitchInvoke()
    {
        if (m_CurrentTwitch != null)
        {
            // A twitch plays only during the idle animation, with idle queued after it, and the
            // next check waits the twitch length plus a random gap. Otherwise the check retries
            // after a random gap. End_Twitch cancels the chain, and the null check stops a call
            // already due.
            if (m_AnimationManager.IsPlaying(m_CurrentTwitch.m_IdleAnimation))
            {
                var lAnimation = m_OutfitTwitchAnimations.Next();
                m_AnimationManager.PlayAnimation(lAnimation, false);
                m_AnimationManager.PlayAnimationQueued(m_CurrentTwitch.m_IdleAnimation);

                Invoke("TwitchInvoke", m_AnimationManager.AnimationTime(lAnimation) + m_CurrentTwitch.RandomTIme());
            }
            else
            {
                Invoke("TwitchInvoke", m_CurrentTwitch.RandomTIme());
            }
        }
    }
}

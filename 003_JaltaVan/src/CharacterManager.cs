/*
 * Manages the player's character: it loads the chosen character index and outfit from user
 * settings, builds the main character and an "opposite" character from prefabs, and can also build
 * standalone UI characters. Start must run first, because it reads the saved index that the name
 * and token lookups depend on. BootCharacter then builds the characters, and a cloud download
 * rebuilds them. Token unlocks pull the current character's token count from settings and mark
 * affordable token-priced store items as purchased. The character window feature borrows the
 * cutscene camera and moves a character transform, saving the old pose so StopDisplayWindow can
 * restore it.
 */
using UnityEngine;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using BrivaRo.FFAudio;
using BrivaRo.LorraNor;
using System.Linq;

public class CharacterManager : SingletonMonoBehaviour<CharacterManager>
{
    /// <summary>
    /// Indexed by character index and by (int)eAvatar, so the order of entries must match both the
    /// name array and the enum.
    /// </summary>
    public CharacterData[] m_CharacterList;
    [HeaderAttribute("- Character Controls -")]
    public int m_CharacterIndex = -1;
    /// <summary>
    /// Parallel to m_CharacterList; its length is also the valid range that TryConvertToAvatar
    /// checks.
    /// </summary>
    private string[] m_CharacterNames = new string[] { "Hugo", "Hugolina" };

    [System.Serializable]
    public class WindowDisplayData
    {
        /// <summary>
        /// Set only in the inspector, because the getters below are read-only; Scale is used as a z
        /// offset and Rotation as a yaw offset by DisplayWindowPosition.
        /// </summary>
        [SerializeField] private Vector2 m_FocalPoint;
        [SerializeField] private float m_Scale;
        [SerializeField] private float m_Rotation;

        public WindowDisplayData() { }

        public Vector2 FocalPoint { get { return m_FocalPoint; } }
        public float Scale { get { return m_Scale; } }
        public float Rotation { get { return m_Rotation; } }
    }

    [System.Serializable]
    public class CharacterData
    {
        public GameObject m_CharacterBase;
        public GameObject m_AnimationManager;
        public string m_DefaultOutfit;
        public int m_MaxTokens;
        /// <summary>
        /// Its world pose is the base that DisplayCharacterWindow captures before the window
        /// offsets are applied.
        /// </summary>
        public Transform m_CharacterWindowPosition;
        public string m_Name = string.Empty;
    }

    public string CurrentOutfit
    {
        get { return m_CurrentOutfit; }
    }

    public string OppositOutfit
    {
        get { return m_OppositOutfit; }
    }

    public string CharacterName
    {
        get { return m_CharacterNames[m_CharacterIndex]; }
    }

    public string[] CharacterNames
    {
        get { return m_CharacterNames; }
    }

    public int CharacterIndex
    {
        get { return m_CharacterIndex; }
    }

    public int OpposingCharacterIndex
    {
        // Assumes exactly two characters: index 0 gives 1 and index 1 gives 0.
        get { return 1 - m_CharacterIndex; }
    }

    public eAvatar CharacterEnum
    {
        // Offsets from eAvatar.Hugo, so the enum's character entries must be consecutive and in
        // the same order as m_CharacterList.
        get { return eAvatar.Hugo + m_CharacterIndex; }
    }

    public int MaxTokens
    {
        get { return m_CurrentCharacter.m_MaxTokens; }
    }

    public string TokenGraphicName
    {
        get { return "Icon_Chip_" + CharacterName; }
    }

    public bool IsCameraWindowActive { get { return m_CharacterWindowActive; } }

    public CharacterHandlerHugo CurrentCharacterHandler
    {
        get { return m_CharacterHandler; }
    }

    public CharacterHandlerHugo OppositCharacterHandler
    {
        get { return m_CharacterHandlerOpposit; }
    }

    private string SavedOutfitName
    {
        // Has a side effect: when no outfit is saved, it writes the current character's default to
        // cloud settings, so IsDirty can also persist a value. It needs m_CurrentCharacter, which
        // is set by CreateCharacter.
        get
        {
            string outfit = string.Empty;
            if (!User.Instance.GetSetting("Outfit_Outfit", out outfit))
            {
                outfit = m_CurrentCharacter.m_DefaultOutfit;
                User.Instance.SetSettingCloud("Outfit_Outfit", outfit);
            }
            return outfit;
        }
    }

    public bool CharacterChanged
    {
        get
        {
            // Compares the character in memory with the one saved in settings, for example after
            // the selection was saved but the scene not yet rebuilt.
            if ((m_CharacterIndex != LoadSelectedCharacterIndex()))
            {
                return true;
            }
            return false;
        }
    }

    public bool IsDirty
    {
        get
        {
            // Reading SavedOutfitName may first store the default outfit, so a missing setting
            // compares against the default rather than against empty.
            if (CurrentOutfit != SavedOutfitName)
            {
                return true;
            }
            return false;
        }
    }

    private Camera m_CurrentCamera;
    [HeaderAttribute("- Render Controls -")]
    public Camera m_AvatarCamera;

    private CharacterData m_CurrentCharacter;
    private GameObject m_ClothingObject;
    private string m_CurrentOutfit;
    private string m_OppositOutfit;

    private Vector3 m_OldCharacterPos;
    private Quaternion m_OldCharacterRot;
    private Vector3 m_CurrentCharacterPos;
    private Vector3 m_CurrentCharacterRot;
    private bool m_CharacterWindowActive;
    private Transform m_CharacterWindowTransform;
    private CharacterHandlerHugo m_CharacterHandler;
    private CharacterHandlerHugo m_CharacterHandlerOpposit;

    public enum eAvatarSegments
    {
        FullVU,
        Eyes,
        Mouth,
        FaceSkin
    }

    public void Start()
    {
        // The avatar camera stays off and renders only on demand inside FaceRender.
        m_AvatarCamera.enabled = false;

        m_ClothingObject = null;
        // The outfit is emptied so that the first ChangeItem call is not skipped by its equality
        // check.
        ClearCharacterItems();

        // Only the index is loaded here; the character objects are built later by BootCharacter.
        m_CharacterIndex = LoadSelectedCharacterIndex();

        User.Instance.OnCloudDataDownloaded += OnCloudDataDownloaded;
        User.Instance.OnResetCloudData += OnResetCloudData;

        // Tint changes are pushed to both the main and the opposite character through
        // TintCharacter.
        TrackTintMgr.Instance.OnTintChanged += TintCharacter;
    }

    public void BootCharacter()
    {
        m_CharacterIndex = LoadSelectedCharacterIndex();
        // Built without an outfit (lUser false) so that the saved outfit can be checked against
        // asset bundle state before it is applied.
        CreateCharacter(m_CharacterIndex, false, null);

        string outfit = SavedOutfitName;
        // If the saved outfit's bundle is not loaded, the default outfit is used instead and
        // persisted, so later SavedOutfitName reads agree with what is shown.
        if (AssetBundleManager.Instance.GetLoadedState(outfit) == AssetBundleManager.LoadedState.NotLoaded)
        {
            outfit = m_CurrentCharacter.m_DefaultOutfit;
            User.Instance.SetSettingCloud("Outfit_Outfit", outfit);
        }

        ChangeItem(outfit, null);

        // eAvatar.None makes CreateOppositeCharacter pick the other character, 1 -
        // m_CharacterIndex.
        CreateOppositeCharacter(eAvatar.None);
    }

    void ClearCharacterItems()
    {
        // ChangeItem skips a name equal to m_CurrentOutfit, so this reset forces the next outfit
        // to be applied to a freshly built character.
        m_CurrentOutfit = string.Empty;
    }

    public void RemoveCharacter()
    {
        if (m_CurrentCharacter != null)
        {
            RemoveCharacter(m_CurrentCharacter);
        }
    }

    public void ResetCharacter(CharacterHandler.CharacterCallback lCallback)
    {
        int characterIndex = LoadSelectedCharacterIndex();

        // A changed selection needs a full rebuild. Otherwise only the saved outfit is reapplied,
        // and ChangeItem ignores it if it is already worn.
        if (m_CharacterIndex != characterIndex)
        {
            RemoveCharacter();
            CreateCharacter(characterIndex, true, lCallback);
        }
        else
        {
            LoadOutfit(lCallback);
        }
    }

    private int LoadSelectedCharacterIndex()
    {
        int characterIndex;
        // A missing setting defaults to character 0, which is also written to cloud settings so
        // later reads find it.
        if (!User.Instance.GetSetting("Outfit_Character", out characterIndex))
        {
            characterIndex = 0;
            User.Instance.SetSettingCloud("Outfit_Character", characterIndex);
        }
        return characterIndex;
    }

    private void RemoveCharacter(CharacterData lCharacterData)
    {
        // Tears down the objects registered on HugoController by CreateCharacter, meaning the
        // animation manager and the character root, and clears the references so they are not used
        // after Destroy.
        Destroy(HugoController.Instance.m_HugoAnimationManager.gameObject);
        HugoController.Instance.m_HugoAnimationManager = null;

        HugoController.Instance.m_HugoRigTransformRoot = null;
        Destroy(HugoController.Instance.m_HugoAnimationTransform.gameObject);
        HugoController.Instance.m_HugoAnimationTransform = null;

        // Clearing the outfit lets the next CreateCharacter/LoadOutfit apply the outfit again
        // instead of skipping it as unchanged.
        ClearCharacterItems();
    }

    private void CreateCharacter(int lCharacterIndex, bool lUser, CharacterHandler.CharacterCallback lCallback)
    {
        m_CharacterIndex = lCharacterIndex;
        // m_CurrentCharacter must be set before LoadOutfit, because SavedOutfitName falls back to
        // its default outfit.
        m_CurrentCharacter = m_CharacterList[lCharacterIndex];

        GameObject characterObject;

        characterObject = (GameObject)Instantiate(m_CurrentCharacter.m_CharacterBase);
        {
            Transform transform = characterObject.transform;
            Generic.ObjectAttach(transform, HugoController.Instance.m_CharacterAnchor);

            HugoController.Instance.m_HugoAnimationTransform = transform;
            // The squash-and-stretch rig root is found by child name, so the prefab must contain a
            // child called "SquashStretchRoot".
            HugoController.Instance.m_HugoRigTransformRoot = Transform_FindInChildren.FindInChildren(transform, "SquashStretchRoot");

            // Gives the whole character the anchor's layer so that it is drawn by the same cameras
            // as the anchor.
            Generic.ForceLayer(characterObject, transform.parent.gameObject.layer);

            m_CharacterHandler = characterObject.GetComponent<CharacterHandlerHugo>();
            m_CharacterHandler.Init(CharacterNames[m_CharacterIndex], CharacterHandlerHugo.CharacterType.Main);
            HugoController.Instance.m_CharacterHandler = m_CharacterHandler;

            // The animation manager is a separate prefab, also attached to the anchor, and it
            // preloads the Animation component found on the character root.
            characterObject = (GameObject)Instantiate(m_CurrentCharacter.m_AnimationManager);
            {
                transform = characterObject.transform;
                Generic.ObjectAttach(transform, HugoController.Instance.m_CharacterAnchor);

                m_CharacterHandler.CharacterAnimationManager = characterObject.GetComponent<AnimationManager>();
                m_CharacterHandler.CharacterAnimationManager.PreLoadAnimation(HugoController.Instance.m_HugoAnimationTransform.GetComponent<Animation>());

                HugoController.Instance.m_HugoAnimationManager = m_CharacterHandler.CharacterAnimationManager;
            }
        }

        if (lUser == true)
        {
            LoadOutfit(lCallback); ;
        }
    }

    private void LoadOutfit(CharacterHandler.CharacterCallback lCallback)
    {
        ChangeItem(SavedOutfitName, lCallback);
    }

    public void ChangeItem(string lName, CharacterHandler.CharacterCallback lCallback)
    {
        // A request for the outfit already stored does nothing, and the handler is not called in
        // that case.
        if (m_CurrentOutfit != lName)
        {
            // Recorded before the handler call, so CurrentOutfit reports the new name even while
            // the handler is still applying it.
            m_CurrentOutfit = lName;

            m_CharacterHandler.ChangeItem(lName, lCallback);
        }
    }

    public StoreItem GetCharacterItem(int characterId)
    {
        // The id is zero-padded to two digits, for example 3 becomes "Character03" and 12 becomes
        // "Character12".
        string itemId = string.Format("Character{0:d2}", characterId);
        return StoreManager.Instance.GetStoreItem(itemId);
    }

    public StoreItem GetNextTokenUnlock(eAvatar lAvatar)
    {
        int charachterTokens;
        User.Instance.GetSetting("Tokens_" + CharacterManager.Instance.CharacterName, out charachterTokens);
        StoreItem[] tokenUnlocks = GetRemainingTokenUnlocksOrdered();
        if (tokenUnlocks.Length > 0)
        {
            return tokenUnlocks[0];
        }
        return null;
    }

    StoreItem[] GetRemainingTokenUnlocksOrdered()
    {
        // Flattens every storefront's items, keeps those that LockedTokenCostAvailableToPlayer
        // accepts, and sorts them by ascending token cost; for example, costs 50, 10 and 30 come
        // out as 10, 30, 50. The filter guarantees that Costs[0] is a TokenPackage, so the cast is
        // not null.
        return StoreManager.Instance.StoreFrontList.SelectMany(lStoreFront => lStoreFront.Items.Where(lItem => LockedTokenCostAvailableToPlayer(lItem))).OrderBy(lItem => (lItem.Costs[0] as TokenPackage).Tokens).ToArray();
    }

    private static bool LockedTokenCostAvailableToPlayer(StoreItem lItem)
    {
        // The && chain short-circuits, so Costs[0] is only read once Costs is known to be
        // non-empty. An item qualifies if it is enabled, its first cost is a token package, it
        // matches the current character and it is not yet purchased.
        return lItem.ItemEnabled && lItem.Costs.Length > 0 && lItem.Costs[0] is TokenPackage && lItem.CheckCharacter(CharacterManager.Instance.CharacterName) && !User.Instance.CheckPurchase(lItem.ItemId);
    }


    public void CheckForTokenUnlocks()
    {
        int charachterTokens;
        User.Instance.GetSetting("Tokens_" + CharacterManager.Instance.CharacterName, out charachterTokens);
        StoreItem[] tokenUnlocks = GetRemainingTokenUnlocksOrdered();
        // Tokens are not deducted, so every remaining item whose cost is at or below the balance
        // unlocks in one call; with 40 tokens and costs 10, 30 and 50, the first two unlock.
        for (int i = 0; i < tokenUnlocks.Length; i++)
        {
            int lTokenCost = (tokenUnlocks[i].Costs[0] as TokenPackage).Tokens;
            if (charachterTokens >= lTokenCost)
            {
                StoreItem unlockedItem = tokenUnlocks[i];

                // Marking the item purchased removes it from later GetRemainingTokenUnlocksOrdered
                // results, so repeat calls do not unlock it again.
                StoreManager.Instance.MarkAsPurchased(unlockedItem);

                string message = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Toast_TokenUnlocked), LocalisationManager.Instance.GetLocalisation(unlockedItem.Name));
                ToastManager.Instance.QueueToast(ToastMessageData.CreateStoreItem(message, unlockedItem));

                Character characterScreen = UISingletonScreen<Character>.Instance;

                // Adds a badge path from the main menu down to this item's gear entry on the
                // character screen.
                BadgeManager.Instance.AddPath("MainMenu", "Celebrity", BadgeManager.EBadgeType.BasicBadge)
                    .AddPath("CharacterScreenRight", "Gear_" + unlockedItem.ItemId)
                    .FinalizePath();
            }
        }
    }

    public int GetCharacterTokens(string lCharacterName = null)
    {
        // A null or empty name means the current character.
        if (string.IsNullOrEmpty(lCharacterName))
            lCharacterName = CharacterManager.Instance.CharacterName;
        int charachterTokens = 0;
        User.Instance.GetSetting("Tokens_" + lCharacterName, out charachterTokens);
        return charachterTokens;
    }

    public bool CheckGift(StoreItem lItem)
    {
        // Null or empty rewards count as no gift.
        if (lItem.Rewards == null || lItem.Rewards.Length == 0)
        {
            return false;
        }

        for (int i = 0; i < lItem.Rewards.Length; i++)
        {
            // Any ObjectTagRewardPackage tagged "Gift" makes the item a gift; other reward types
            // are skipped.
            if (lItem.Rewards[i] is ObjectTagRewardPackage)
            {
                if ((lItem.Rewards[i] as ObjectTagRewardPackage).Tag == "Gift")
                {
                    return true;
                }
            }
        }

        return false;
    }

    public static bool CheckHidden(StoreItem lItem)
    {
        if (lItem.Rewards == null || lItem.Rewards.Length == 0)
        {
            return false;
        }

        for (int i = 0; i < lItem.Rewards.Length; i++)
        {
            if (lItem.Rewards[i] is ObjectTagRewardPackage)
            {
                // A "Hidden" tag hides the item only until the user has purchased it, and the
                // first such tag decides the result.
                if ((lItem.Rewards[i] as ObjectTagRewardPackage).Tag == "Hidden")
                {
                    if (User.Instance.CheckPurchase(lItem.ItemId))
                    {
                        return false;
                    }
                    return true;
                }
            }
        }

        return false;
    }

    bool CheckCharacterClothing()
    {
        return true;
    }
    public void DisplayCharacterWindow(WindowDisplayData lDisplayData)
    {
        DisplayCharacterWindow(lDisplayData.FocalPoint, lDisplayData.Scale, lDisplayData.Rotation);
    }
    public void DisplayCharacterWindow(Vector2 lFocalPostion, float lSize, float lRotation)
    {
        // Captures the current character's window pose as the base that DisplayWindowPosition
        // offsets; this must happen before SetupDisplayWindow positions the transform.
        m_CurrentCharacterPos = m_CurrentCharacter.m_CharacterWindowPosition.position;
        m_CurrentCharacterRot = m_CurrentCharacter.m_CharacterWindowPosition.rotation.eulerAngles;

        SetupDisplayWindow(lFocalPostion, lSize, lRotation, HugoController.Instance.m_HugoTransform);
        m_CharacterHandler.ResetShadow();
    }

    public void SetupDisplayWindow(Vector2 lFocalPostion, float lSize, float lRotation, Transform lCharacterWindowTransform)
    {
        m_CharacterWindowTransform = lCharacterWindowTransform;

        // Saves the pose so that StopDisplayWindow can put the transform back.
        m_OldCharacterPos = m_CharacterWindowTransform.position;
        m_OldCharacterRot = m_CharacterWindowTransform.rotation;

        CutsceneManager.Instance.StopCutscene();
        // Takes over the cutscene camera, after stopping any running cutscene, and draws it at
        // depth 15 with a 65 degree field of view.
        CutsceneManager.Instance.CutsceneCamera.depth = 15;
        CutsceneManager.Instance.CutsceneCamera.fieldOfView = 65.0f;
        CutsceneManager.Instance.CutsceneCameraGameObject = true;

        // Relies on m_CurrentCharacterPos/Rot from an earlier DisplayCharacterWindow call when
        // this overload is called directly.
        DisplayWindowPosition(lFocalPostion, lSize, lRotation);

        m_CharacterWindowActive = true;
    }

    public void SetupDisplayWindow(Vector2 lFocalPostion, Transform lCharacterWindowTransform)
    {
        // Same setup as the overload above, but it sets only the camera focal point and leaves the
        // transform's position and rotation unchanged.
        m_CharacterWindowTransform = lCharacterWindowTransform;

        m_OldCharacterPos = m_CharacterWindowTransform.position;
        m_OldCharacterRot = m_CharacterWindowTransform.rotation;

        CutsceneManager.Instance.StopCutscene();
        CutsceneManager.Instance.CutsceneCamera.depth = 15;
        CutsceneManager.Instance.CutsceneCamera.fieldOfView = 65.0f;
        CutsceneManager.Instance.CutsceneCameraGameObject = true;

        DisplayWindowPosition(lFocalPostion);

        m_CharacterWindowActive = true;
    }

    public void StopDisplayWindow()
    {
        CutsceneManager.Instance.ResetCutscene();

        // The transform is nulled after restoring, so a second call does not restore a stale pose,
        // and DisplayWindowPosition becomes a no-op.
        if (m_CharacterWindowTransform != null)
        {
            m_CharacterWindowTransform.position = m_OldCharacterPos;
            m_CharacterWindowTransform.rotation = m_OldCharacterRot;
            m_CharacterWindowTransform = null;

            m_CharacterHandler.ResetShadow();
        }

        m_CharacterWindowActive = false;
    }

    public void DisplayWindowPosition(WindowDisplayData lDisplayData)
    {
        DisplayWindowPosition(lDisplayData.FocalPoint, lDisplayData.Scale, lDisplayData.Rotation);
    }

    public void DisplayWindowPosition(Vector2 lFocalPostion)
    {
        // Without an active window transform there is nothing to frame, so the call is ignored.
        if (m_CharacterWindowTransform != null)
        {
            CutsceneManager.Instance.CameraCenterFlocalPosition = lFocalPostion;
            CutsceneManager.Instance.CutsceneCamera.fieldOfView = 65.0f;
        }
    }

    public void DisplayWindowPosition(Vector2 lFocalPostion, float lSize, float lRotation)
    {
        if (m_CharacterWindowTransform != null)
        {
            DisplayWindowPosition(lFocalPostion);

            // Offsets are applied to the captured base, not to the current pose, so repeated calls
            // do not add up; with a base z of 2 and lSize 1.5, z becomes 3.5.
            m_CharacterWindowTransform.position = new Vector3(m_CurrentCharacterPos.x, m_CurrentCharacterPos.y, m_CurrentCharacterPos.z + lSize);
            // lRotation is added to the base yaw only; pitch and roll keep the base values.
            m_CharacterWindowTransform.rotation = Quaternion.Euler(m_CurrentCharacterRot.x, m_CurrentCharacterRot.y + lRotation, m_CurrentCharacterRot.z);
        }
    }

    public CharacterHandlerHugo CreateOppositeCharacter(eAvatar lAvatar = eAvatar.None, CharacterHandler.CharacterCallback lCallback = null)
    {
        if (lAvatar == eAvatar.None)
        {
            // Assumes the enum value of each character equals its list index, so character 0 gives
            // avatar 1.
            lAvatar = (eAvatar)(1 - m_CharacterIndex);
        }

        if (m_CharacterHandlerOpposit != null)
        {
            // An existing opposite character with the requested name is reused, and the callback
            // is invoked at once with true instead of reloading the outfit.
            if (m_CharacterHandlerOpposit.CharacterName == lAvatar.ToString())
            {
                if (lCallback != null)
                {
                    lCallback(m_CharacterHandlerOpposit, true);
                }
                return m_CharacterHandlerOpposit;
            }
            RemoveOppositeCharacter();
        }

        CharacterData characterData = m_CharacterList[(int)lAvatar];

        // The opposite character always wears its character's default outfit, not a saved one.
        m_OppositOutfit = characterData.m_DefaultOutfit;

        GameObject characterObject;

        characterObject = (GameObject)Instantiate(characterData.m_CharacterBase);
        characterObject.name = "OppositeCharacter";

        Transform transform = characterObject.transform;

        m_CharacterHandlerOpposit = characterObject.GetComponent<CharacterHandlerHugo>();
        m_CharacterHandlerOpposit.Init(CharacterNames[(int)lAvatar], CharacterHandlerHugo.CharacterType.Opposite);

        characterObject = (GameObject)Instantiate(characterData.m_AnimationManager);
        // Unlike the main character, this one is not attached to the anchor; its animation manager
        // is parented under the character itself.
        Generic.ObjectAttach(characterObject.transform, transform);

        m_CharacterHandlerOpposit.CharacterAnimationManager = characterObject.GetComponent<AnimationManager>();
        // Looks the Animation component up among children, whereas the main character reads it
        // from the root.
        m_CharacterHandlerOpposit.CharacterAnimationManager.PreLoadAnimation(transform.GetComponentInChildren<Animation>());

        m_CharacterHandlerOpposit.ChangeItem(m_OppositOutfit, lCallback);

        return m_CharacterHandlerOpposit;
    }

    public void RemoveOppositeCharacter()
    {
        if (m_CharacterHandlerOpposit != null)
        {
            Destroy(m_CharacterHandlerOpposit.gameObject);
            m_CharacterHandlerOpposit = null;
        }
    }

    /// <summary>
    /// Builds an independent character for UI use. The manager keeps no reference to it, so it is
    /// neither tinted nor removed here, and the caller owns it.
    /// </summary>
    public CharacterHandlerHugo InitUICharacter(string lOutfit, CharacterHandler.CharacterCallback lCallback = null)
    {
        eAvatar lAvatar = eAvatar.Hugo;
        // The avatar is inferred from the outfit name prefix; any other prefix builds the default
        // avatar.
        if (lOutfit.StartsWith("hugolinacharacter_"))
        {
            lAvatar = eAvatar.Hugolina;
        }

        CharacterData characterData = m_CharacterList[(int)lAvatar];

        GameObject characterObject;
        characterObject = (GameObject)Instantiate(characterData.m_CharacterBase);
        // The format arguments are swapped on purpose: the outfit goes first and the avatar in
        // parentheses, for example "UICharacter - hugolinacharacter_x ( Hugolina )".
        characterObject.name = string.Format("UICharacter - {1} ( {0} )", lAvatar.ToString(), lOutfit);

        Transform transform = characterObject.transform;

        CharacterHandlerHugo characterHandler = characterObject.GetComponent<CharacterHandlerHugo>();
        characterHandler.Init(CharacterNames[(int)lAvatar], CharacterHandlerHugo.CharacterType.UI);

        characterObject = (GameObject)Instantiate(characterData.m_AnimationManager);
        Generic.ObjectAttach(characterObject.transform, transform);

        characterHandler.CharacterAnimationManager = characterObject.GetComponent<AnimationManager>();
        characterHandler.CharacterAnimationManager.PreLoadAnimation(transform.GetComponentInChildren<Animation>());

        characterHandler.ChangeItem(lOutfit, lCallback);

        return characterHandler;
    }

    public bool TryConvertToAvatar(int lCharacterIndex, out eAvatar lAvatar)
    {
        // Valid indices are 0 to m_CharacterNames.Length - 1. Anything else reports false and sets
        // eAvatar.Hugo.
        if (lCharacterIndex >= 0 && lCharacterIndex < m_CharacterNames.Length)
        {
            lAvatar = (eAvatar)lCharacterIndex;

            return true;
        }

        lAvatar = eAvatar.Hugo;

        return false;
    }

    public GameObject FindUVRefrence(string lUVRefrenceName)
    {
        if (!string.IsNullOrEmpty(lUVRefrenceName))
        {
            // Searches only this manager's own child hierarchy. An empty name or no match gives
            // null.
            Transform transform = Transform_FindInChildren.FindInChildren(base.transform, lUVRefrenceName);
            if (transform != null)
            {
                return transform.gameObject;
            }
        }
        return null;
    }

    public void FaceRender(RenderTexture lRenderTexture)
    {
        // Renders a single frame into the texture, then disables the camera and clears its target
        // so that it does not keep rendering every frame.
        m_AvatarCamera.targetTexture = lRenderTexture;
        m_AvatarCamera.enabled = true;
        m_AvatarCamera.Render();
        m_AvatarCamera.enabled = false;
        m_AvatarCamera.targetTexture = null;
    }

    public void TintCharacter(Color lColor)
    {
        // Either handler may not exist yet, for example before BootCharacter, so each one is
        // null-checked.
        if (m_CharacterHandler != null)
        {
            m_CharacterHandler.CharacterTint(lColor);
        }
        if (m_CharacterHandlerOpposit != null)
        {
            m_CharacterHandlerOpposit.CharacterTint(lColor);
        }
    }

    public void OnCloudDataDownloaded()
    {
        // Downloaded settings may hold a different character or outfit, so the main character is
        // torn down and rebuilt from them; BootCharacter reuses the opposite character if it still
        // matches.
        RemoveCharacter();
        BootCharacter();
    }

    public void OnResetCloudData() { }
}

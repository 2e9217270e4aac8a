/*
 * Runs a customisation screen with Outfit, Trolley and Boost tabs. For the Outfit and Trolley tabs
 * it fills a wrapped scroll grid with store items, shows a model of the centred item on a rotating
 * plinth behind a curtain, and shows buy or price controls for that item. Opening goes through
 * ShowMenu, then ShowMenu_InvokeNextFrame, which rebuilds the grid and, 0.4 s later, Item_Invoke,
 * which spawns the model. Centring a different panel schedules ChangeItem_Invoke; its load
 * callbacks either finish at once or park the finishing step in m_CurtainCallback, and
 * TweenCurtain fires it when a closing tween ends. LateUpdate drives spin, click sounds and the
 * curtain each frame, and SaveItem equips an owned item whenever a tab or the screen is left.
 */
using System;
using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using BrivaRo.LorraNor;
using UnityEngine;

public class Character : UISingletonScreen<Character>
{
    [Header("~ Items ~")]
    public Transform m_ItemGrid;
    /// <summary>
    /// Indexed by the integer value of eCustomisationPanels in SetupRadialMenu, so element 0 is the
    /// Trolley panel template and element 1 the Outfit one.
    /// </summary>
    public GameObject[] m_ItemPenels;
    public float m_OutfitHeight;
    public float m_OutfitFocalRotation;
    public GameObject m_OutfitPlinth;
    public Transform m_OutfitPlinthTransform;
    public GameObject m_OutfitHilight;
    public TwitchInfo m_TwitchInfo;
	public float m_TrolleyHeight;
    public GameObject m_TrolleyPlinth;
    public Transform m_TrolleyPlinthTransform;
    public GameObject m_TrolleyHilight;
    public GameObject m_ScreenEffectControl;
    public UISlider m_ScreenEffectSlider;
    private StoreItem m_PreviousItem;
    /// <summary>
    /// Item at the centre of the grid. The centre callback copies it to m_PreviousItem first, so
    /// only an actual change of item starts a swap.
    /// </summary>
    private StoreItem m_CurrentItem;
    /// <summary>
    /// Grid panel of the last centred item. The buy callback uses it to turn on the tick and the
    /// owned shader.
    /// </summary>
    private Transform m_ThumbnailTransformOutfit;
    private Transform m_StartTransform;
    /// <summary>
    /// Copied from m_ThumbnailTransformOutfit when a purchase starts. Purchase hides its discount
    /// and event markers, then clears it so this happens once.
    /// </summary>
    private Transform m_ThumbnailTransform;
    [Header("~ Outfit ~")]
    public Vector2 m_OutfitFocalPosition = Vector2.zero;
    public int m_OutfitCellWidth = 132;
    [Header("~ Trolley ~")]
    public Vector2 m_TrolleyFocalPosition = Vector2.zero;
    public int m_TrolleyCellWidth = 132;
    [Header("~ Curtain ~")]
    public Material m_Curtain;
    public AnimationCurve m_CurtainTween;
    public float m_CurtainTime = 1f;
    [Header("~ Boost ~")]
    public GameObject m_BoostHilight;
    public UITable m_BoostTable;
    [Header("~ Shader ~")]
    public Shader m_ItemOwnedShader;
    public Shader m_ItemUnOwnedShader;
    [Header("~ Audio ~")]
    public AudioPoolClip m_CoinPurchase;
    public AudioPoolClip m_GemPurchase;
    public AudioPoolClip m_SpinAudio;
    public AudioPoolClip m_CurtainAudio;
    private bool m_TutorialPush;
    /// <summary>
    /// Seconds of drag-driven spin still left. OnDrag sets it to 2, and while it is at or below
    /// zero the tabs apply their own idle motion instead.
    /// </summary>
    private float m_DragTime;
    private BoxCollider2D m_Collider;
    private TrolleyBase m_Trolley;
    private CharacterHandler m_Character;
    /// <summary>
    /// Degrees turned since the last spin click. RotationCLicker plays a sound each time this
    /// passes 10.
    /// </summary>
    private float m_Clicker;
    /// <summary>
    /// Rotation change of the last frame. When there is no drag input it decays by 0.8 per frame to
    /// give the spin momentum.
    /// </summary>
    private float m_Magnitude;
    /// <summary>
    /// Set by OnDrag and cleared at the end of every LateUpdate, so it is true only in frames that
    /// received drag input.
    /// </summary>
    private bool m_Drag;
    private eCustomisationPanels m_CurrentScreenType = eCustomisationPanels.None;
    /// <summary>
    /// Preview target set by Screen_PreviewItem. Init clears both fields on every ShowMenu, so a
    /// preview set before ShowMenu is dropped.
    /// </summary>
    private eCustomisationPanels m_ItemOverrideType = eCustomisationPanels.None;
    private string m_ItemOverride = string.Empty;
    private string m_DefaultIdle = "FrontEnd_Idle";
    private Vector3 m_Rotation = Vector3.zero;
    private Vector3 m_OldRotation = Vector3.zero;
    private Vector3 m_RotationOffset = Vector3.zero;
    /// <summary>
    /// Curtain texture offset: x runs from -0.5 when open to 0 when closed, and y is kept at 0.
    /// </summary>
    private Vector2 m_MaterialOffset = Vector2.zero;
    /// <summary>
    /// Seconds left in the running curtain tween. Item_OnCenterCallback also reads it to time the
    /// item swap.
    /// </summary>
    private float m_CurtainTweenTime;
    /// <summary>
    /// Starts as Wait, the first enum value, until ResetCurtains or CurtainOpen sets it.
    /// </summary>
    private eTransition m_Transition;
    /// <summary>
    /// Finishing step held back while a curtain is moving. TweenCurtain runs it once when a closing
    /// tween ends, and HideMenu and ChangeItem_Invoke drop it.
    /// </summary>
    private CurtainCallback m_CurtainCallback;

    /// <summary>
    /// Previous character object, kept visible while its replacement loads and destroyed when the
    /// new one completes.
    /// </summary>
    private GameObject m_OldCharacter;
    private int Debug_FunctionIndex;


    protected override string m_ScreenName { get { return "CharacterUpdate"; } }

    /// <summary>
    /// Init runs before the base show, the collider is enabled so drags reach OnDrag, and the
    /// curtain is reset to its open state.
    /// </summary>
    public override void ShowMenu()
    {
        Init();

        base.ShowMenu();
        m_Collider = GetComponent<BoxCollider2D>();
        m_Collider.enabled = true;
        ResetCurtains(false);
      
    }
    private void Debug_ClearCache()
    {
       // Clears the engine's cache of downloaded asset bundles.
       Caching.CleanCache(); 
    }

    /// <summary>
    /// Runs one frame after a show or tab change. It rebuilds the grid and current item, then
    /// spawns the model 0.4 s later.
    /// </summary>
    public override void ShowMenu_InvokeNextFrame()
    {
        SetupRadialMenus();
        Invoke("Item_Invoke", 0.4f);

    }

    public override void HideMenu()
    {
        // Pending invokes are cancelled first so that a delayed Item_Invoke or ChangeItem_Invoke
        // cannot spawn a model into a hidden screen.
        CancelInvoke();
        Generic.DestroyChildren(m_ItemGrid);
        Generic.DestroyChildren(m_BoostTable.transform);
        SingletonMonoBehaviour<HugoController>.Instance.m_HugoTransform.localRotation = Quaternion.identity;
        m_OutfitPlinth.SetActive(false);
        m_TrolleyPlinth.SetActive(false);
        m_Collider.enabled = false;
        // Drops any parked curtain step so a load finishing after hide does not run
        // CharacterCompleteCallback or TrolleyCompleteCallback.
        m_CurtainCallback = null;
		UiInstance.DisplayPanel("DownloadDifficulty", false);
        DisplayPower(null, false);
        

        base.HideMenu();
    }

    /// <summary>
    /// Leaves the screen: saves the equipped item while m_CurrentItem is still valid, resets the
    /// shared managers and destroys every preview model.
    /// </summary>
    private void ExitMenu()
    {
        CancelInvoke();
        SaveItem();

        SingletonMonoBehaviour<AssetBundleManager>.Instance.CancelAllInQueue(eAssetBundleType.HT2_UI);
        SingletonMonoBehaviour<CharacterManager>.Instance.ResetCharacter(null);
        SingletonMonoBehaviour<TrolleyManager>.Instance.LoadTrolley(null);
        SingletonMonoBehaviour<CharacterManager>.Instance.CreateOppositeCharacter(eAvatar.None,null);
        SingletonMonoBehaviour<CharacterManager>.Instance.StopDisplayWindow();

        DestroyOldCharacter();
        DestroyCharacter();
        DestroyTrolley();

        // Falls back to the Frontend cutscene only when no cutscene is playing.
        if (string.IsNullOrEmpty(SingletonMonoBehaviour<CutsceneManager>.Instance.CurrentCutscene))
        {
            SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("Frontend", false, false);
        }
        // The actual HideMenu is deferred by two frames through HideMenu_Invoke.
        this.InvokeFrameFF("HideMenu_Invoke", 2);

    }

    public void HideMenu_Invoke()
    {
        this.HideMenu();
    }

    #region ButtonCallbacks

    public void Home_TabCallback()
    {
        ExitMenu();
        
    }

    public void ShowTrolleyScreen()
    {        
        // The type must be set before ShowMenu, because SetupRadialMenus and Item_Invoke branch on
        // it one frame later.
        m_CurrentScreenType = eCustomisationPanels.Trolley;
        ShowMenu();

    }

    public void ShowOutfitScreen()
    {
        m_CurrentScreenType = eCustomisationPanels.Outfit;
        ShowMenu();
    }
    public void ShowBoostScreen()
    {
        m_CurrentScreenType = eCustomisationPanels.Boost;
        ShowMenu();
    }

    public void ShowTrolley_Callback()
    {
        ChangeTab(eCustomisationPanels.Trolley);
    }

    public void ShowOutfit_Callback()
    {
        ChangeTab(eCustomisationPanels.Outfit);
    }

    public void ShowBoost_Callback()
    {
        ChangeTab(eCustomisationPanels.Boost);
    }

    /// <summary>
    /// Does nothing when the tab is already open. Otherwise it tears down the old tab and rebuilds
    /// the new one on the next frame.
    /// </summary>
    private void ChangeTab(eCustomisationPanels lPanel)
    {
       
        if (m_CurrentScreenType != lPanel)
        {
            CancelInvoke();
            // Saving happens while m_CurrentScreenType still names the old tab, so the old tab's
            // item is equipped.
            SaveItem();
            SingletonMonoBehaviour<CharacterManager>.Instance.StopDisplayWindow();
            DisplayPower(null, false);
            UiInstance.DisplayPanel("DownloadDifficulty", false);

            switch (m_CurrentScreenType)
            {
                case eCustomisationPanels.Outfit:
                    DestroyCharacter();
                    break;
                case eCustomisationPanels.Trolley:
                    DestroyTrolley();
                    break;
                case eCustomisationPanels.Boost:
                    break;
            }

            m_CurrentScreenType = lPanel;

            m_ScreenEffectControl.SetActive(false);
          

            switch (m_CurrentScreenType)
            {
                case eCustomisationPanels.Outfit:
                    // Model tabs start with the curtain open. The Boost tab has no model and
                    // leaves the curtain as it is.
                    ResetCurtains(false);
                    break;

                case eCustomisationPanels.Trolley:
                    ResetCurtains(false);
                    break;
                case eCustomisationPanels.Boost:
                    break;
            }

            this.InvokeFrameFF("ShowMenu_InvokeNextFrame", 1);
            
        }
    }

    
    private void DestroyCharacter()
    {
        if (m_Character != null)
        {
            UnityEngine.Object.Destroy(m_Character.gameObject);
            m_Character = null;
        }
    }

    private void DestroyTrolley()
    {
        if (m_Trolley != null)
        {
            UnityEngine.Object.Destroy(m_Trolley.gameObject);
            m_Trolley = null;
        }
    }

    /// <summary>
    /// Spawns the preview model for the current item. With no item yet, it re-runs
    /// ShowMenu_InvokeNextFrame, which rebuilds the grid and calls back here 0.4 s later, looping
    /// until an item exists.
    /// </summary>
    public void Item_Invoke()
    {
        if (m_CurrentScreenType != eCustomisationPanels.Boost && m_CurrentItem == null)
        {
            this.InvokeFrameFF("ShowMenu_InvokeNextFrame", 1);
            return;
        }

        m_DragTime = 0.0f;
        m_Rotation = Vector3.zero;
        switch (m_CurrentScreenType)
        {
            case eCustomisationPanels.Outfit:
                m_RotationOffset.y = 0f;
                // The handler is returned at once and placed in the display window.
                // CharacterInitCallback attaches it to the plinth once loading succeeds.
                m_Character = SingletonMonoBehaviour<CharacterManager>.Instance.InitUICharacter(m_CurrentItem.Name, CharacterInitCallback);
                SingletonMonoBehaviour<CharacterManager>.Instance.SetupDisplayWindow(m_OutfitFocalPosition, m_Character.transform);
                m_OutfitPlinth.SetActive(true);
                m_OutfitPlinthTransform.localRotation = Quaternion.Euler(m_Rotation);
                break;
            case eCustomisationPanels.Trolley:
                m_RotationOffset.y = 0.0f;
                m_Trolley = SingletonMonoBehaviour<TrolleyManager>.Instance.InitUITrolley(m_CurrentItem.Name, TrolleyInitCallback);
                SingletonMonoBehaviour<CharacterManager>.Instance.SetupDisplayWindow(m_TrolleyFocalPosition, m_Trolley.transform);
                m_TrolleyPlinth.SetActive(true);
                m_TrolleyPlinthTransform.localRotation = Quaternion.Euler(m_Rotation);
                break;

            case eCustomisationPanels.Boost:
                break;

        }


    }

    public void Update()
    {
        // Cloud actions are handled only while this screen is on top of the screen stack.
        if (UIScreen.TopScreen == this)
        {
            User.Instance.HandleCloudAction();
        }
    }

    //LateUpdate
    public void LateUpdate()
    {

        // All spin and curtain motion runs only while the screen is active and the character
        // camera window is up.
        if (IsScreenActive && SingletonMonoBehaviour<CharacterManager>.Instance.IsCameraWindowActive)
        {

            if (m_DragTime >= 0.0f)
            {
                m_DragTime -= Time.deltaTime;
                if (!m_Drag)
                {
                    // Momentum step: without drag input, each frame adds 0.8 of the previous step.
                    // A drag that moved -10 degrees continues with -8, -6.4 and so on, about -40
                    // degrees more in total.
                    m_OldRotation = m_Rotation;
                    m_Magnitude *= 0.8f;
                    m_Rotation.y += m_Magnitude;

                }
                // Also stores this frame's change back into m_Magnitude. In a drag frame that
                // change is the drag step, because OnDrag set m_OldRotation.
                RotationCLicker(m_Rotation.y, m_OldRotation.y);
                if (m_DragTime <= 0.0f)
                {
                    // When the drag time runs out, the angle is wrapped to keep it within ±360
                    // degrees.
                    m_Rotation.y %= 360.0f;
                }

            }
            switch (m_CurrentScreenType)
            {
                case eCustomisationPanels.Trolley:
                    if (m_DragTime <= 0.0f)
                    {
                        // After a drag, the trolley keeps turning on its own at 45 degrees per
                        // second.
                        m_Rotation.y += 45.0f * Time.deltaTime;
                    }
                    m_TrolleyPlinthTransform.localRotation = Quaternion.Euler(m_Rotation);
                    TweenCurtain();
                    break;

                case eCustomisationPanels.Outfit:
                    if (m_DragTime <= 0.0f)
                    {
                        // After a drag, the outfit eases back toward facing forward, keeping 90%
                        // of its angle each frame, with m_RotationOffset added on top.
                        m_Rotation.y *= 0.9f;
                    }
                    m_OutfitPlinthTransform.localRotation = Quaternion.Euler(m_Rotation + m_RotationOffset);
                    TweenCurtain();
                    break;
                case eCustomisationPanels.Boost:
                    break;
            }
        }
      
        // Cleared every frame, even while inactive, so a drag counts only for the frame it arrived
        // in.
        m_Drag = false;
    }

    /// <summary>
    /// Plays one click per 10 degrees turned. A total above 20 is reset to 0 instead of carried
    /// over: 8 + 5 = 13 clicks and leaves 3, while 0 + 25 clicks once and leaves 0.
    /// </summary>
    public void RotationCLicker(float lNew, float lOld)
    {
        m_Magnitude = lNew - lOld;
        m_Clicker += Mathf.Abs(m_Magnitude);

        if (m_Clicker > 10.0f)
        {
            if (m_Clicker > 20.0f)
            {
                m_Clicker = 0.0f;
            }
            else
            {
                m_Clicker -= 10.0f;
            }

            m_SpinAudio.PlayClip();
        }
    }

    /// <summary>
    /// Selects the item to centre the next time the grid is built. The store front name is parsed
    /// case-insensitively into eCustomisationPanels, and Enum.Parse throws if it matches no member.
    /// </summary>
    public void Screen_PreviewItem(StoreItem lItem)
    {
        StoreFront lFront = StoreManager.Instance.GetStoreFrontByItemId(lItem.ItemId);

        if (lFront != null)
        {
            m_ItemOverrideType = (eCustomisationPanels)Enum.Parse(typeof(eCustomisationPanels), lFront.Name, true);
            m_ItemOverride = lItem.Name;

            switch (m_ItemOverrideType)
            {
                case eCustomisationPanels.Outfit:
                    break;
                case eCustomisationPanels.Trolley:
                    break;
            }
        }
    }

    #endregion
    #region Radial Menu

    /// <summary>
    /// Missing store data only raises an error message. Showing carries on, and the preview
    /// override is always cleared.
    /// </summary>
    private void Init()
    {
        if (StoreManager.Instance.StoreFrontList == null)
        {
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_NoStoreData.ToString()));
        }

       
        m_ItemOverrideType = eCustomisationPanels.None;
        m_ItemOverride = string.Empty;       
    }

    /// <summary>
    /// Resets labels, highlights and panels, then builds the content for the current tab.
    /// m_CurrentItem is cleared first so Item_Invoke waits for the value the new grid produces.
    /// </summary>
    public void SetupRadialMenus()
    {
        UILabel lLabel = GetLabel("ManagedLable GearName");
        string lString = string.Empty;
        GetLabel("ManagedLable GearSubName").text = lString;
        lLabel.text = lString;

        m_OutfitHilight.SetActive(false);
        m_TrolleyHilight.SetActive(false);
        m_BoostHilight.SetActive(false);
        DisplayPanel("BoostPanel", false);
        DisplayPanel("CustomisationPanel", false);
        DisplayPanel("Purchase", false);
        DisplayPanel("Download", false);
        m_CurrentItem=null;

        switch (m_CurrentScreenType)
        {
            case eCustomisationPanels.Outfit:
                m_OutfitHilight.SetActive(true);
                DisplayPanel("CustomisationPanel", true);
                // The enum name, for example "Outfit", is used both as the store front name and in
                // the settings key "Outfit_Outfit", which is the key Item_EquipCallback writes
                // with its "Outfit_{0}" format.
                m_CurrentItem = SetupRadialMenu(eCustomisationPanels.Outfit, "Outfit_Outfit", m_CurrentScreenType.ToString().ToString(), "Thumbnails/{0}", Item_OnFinishCallback, Item_OnCenterCallback, Item_OnDragStartedCallback, Item_OnDragFinisedCallback, m_OutfitCellWidth);
                break;
            case eCustomisationPanels.Trolley:
                m_TrolleyHilight.SetActive(true);
                DisplayPanel("CustomisationPanel", true);
                m_CurrentItem = SetupRadialMenu(eCustomisationPanels.Trolley, "Outfit_Trolley", m_CurrentScreenType.ToString().ToString(), "Thumbnails/{0}", Item_OnFinishCallback, Item_OnCenterCallback, Item_OnDragStartedCallback, Item_OnDragFinisedCallback, m_TrolleyCellWidth);
                break;
            case eCustomisationPanels.Boost:
                m_BoostHilight.SetActive(true);
                DisplayPanel("BoostPanel", true);
                GetLabel("ManagedLable GearName").text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Boosts.ToString());
                Generic.DestroyChildren(m_BoostTable.transform);
                // The Boost tab has no grid item and no model. Its table is emptied and filled
                // again by the shop on every visit.
                ShopMain.Instance.PopulateBoostsTab(m_BoostTable);
                break;
        }
    }

    /// <summary>
    /// Picks the item to centre: the preview override when it is for this tab and not empty,
    /// otherwise the item saved when it was last equipped. It then fills the grid and hooks the
    /// centre and drag callbacks after filling.
    /// </summary>
    private StoreItem SetupRadialMenu(eCustomisationPanels lType, string lSettingsPrefix, string lCatagory, string lThumbnailPath, SpringPanel.OnFinished lOnFinishedCallback, UICenterOnChild.OnCenterCallback lOnCenterCallback, UIScrollView.OnDragNotification OnDragStartedCallback, UIScrollView.OnDragNotification OnDragFinishedCallback, int lItemSize)
    {
        string lCurrentItem = string.Empty;
        if (m_ItemOverrideType == lType && !string.IsNullOrEmpty(m_ItemOverride))
        {
            lCurrentItem = m_ItemOverride;
        }
        else
        {
            User.Instance.GetSetting(lSettingsPrefix, out lCurrentItem);
        }

        FFGridWrap lGrid=m_ItemGrid.GetComponent<FFGridWrap>();
        // The cell width is set before FillGrid, whose wrap Init lays the panels out at this size.
        lGrid.itemSize = lItemSize;      
        StoreItem lItem = FillGrid(m_ItemGrid, StoreManager.Instance.GetStoreFront(lCatagory), lCatagory, m_ItemPenels[(int)lType], lThumbnailPath, lCurrentItem);
        lGrid.CenterOnChildCallback(lOnFinishedCallback, lOnCenterCallback);

        lGrid.DragCallback(OnDragStartedCallback, OnDragFinishedCallback);
        return lItem;
    }

    /// <summary>
    /// Fills the wrapped grid with one panel per enabled item of the store front that suits this
    /// device, named "Gear_<item id>" (the name the centre callback and the badges read) and
    /// showing its thumbnail (the owned look and tick for items the player has), then centres it
    /// on the current item, which it returns (the first item when the current one is not in the
    /// front).
    /// </summary>
    private StoreItem FillGrid(Transform lGrid, StoreFront lFront, string lCatagory, GameObject lItemPanel, string lThumbnailPath, string lCurrentItem)
    {
        Generic.DestroyChildren(lGrid);
        StoreItem lSelected = null;
        if (lFront != null && lFront.Items != null)
        {
            foreach (StoreItem lStoreItem in lFront.Items)
            {
                // Disabled items and items whose CheckPerformance fails get no panel, and so can
                // never be selected.
                if (!lStoreItem.ItemEnabled || !lStoreItem.CheckPerformance())
                {
                    continue;
                }
                GameObject lPanel = Instantiate(lItemPanel);
                lPanel.name = "Gear_" + lStoreItem.ItemId;
                lPanel.SetActive(true);
                Generic.ObjectAttach(lPanel.transform, lGrid);

                bool lOwned = CheckOwned(lStoreItem);
                UITexture lThumbnail = lPanel.GetComponentInChildren<UITexture>(true);
                if (lThumbnail != null)
                {
                    // The thumbnail path format receives the item name, for example
                    // "Thumbnails/{0}" becomes "Thumbnails/" plus the name. Resources.Load returns
                    // null when no such asset exists.
                    lThumbnail.mainTexture = Resources.Load<Texture>(string.Format(lThumbnailPath, lStoreItem.Name));
                    lThumbnail.shader = lOwned ? m_ItemOwnedShader : m_ItemUnOwnedShader;
                }
                Transform lTick = lPanel.transform.FindChild("Tick");
                if (lTick != null)
                {
                    lTick.gameObject.SetActive(lOwned);
                }
                // The first kept item is the default, and it is replaced only by an item whose
                // name equals lCurrentItem. With items A, B, C and current item B, the result is
                // B; with an unknown name it is A.
                if (lSelected == null || lStoreItem.Name == lCurrentItem)
                {
                    lSelected = lStoreItem;
                }
            }
        }

        FFGridWrap lWrap = lGrid.GetComponent<FFGridWrap>();
        // With no kept items nothing is centred, and null is returned.
        if (lWrap != null && lSelected != null)
        {
            lWrap.Init();
            lWrap.CenterOnChild("Gear_" + lSelected.ItemId);
        }
        return lSelected;
    }

    /// <summary>
    /// Returns the Level of the first GenericUpgrade among the item's rewards, or 0 when there are
    /// no rewards or none is an upgrade.
    /// </summary>
    private int GetUpgrade(StoreItem lItem)
    {
        if (lItem.Rewards == null || lItem.Rewards.Length == 0)
        {
            return 0;
        }

        for (int index = 0; index < lItem.Rewards.Length; index++)
        {
            GenericUpgrade lUpgrade = lItem.Rewards[index] as GenericUpgrade;
            if (lUpgrade != null)
            {
                return lUpgrade.Level;
            }
        }

        return 0;
    }

    /// <summary>
    /// Centring is ignored until the current tab's model exists, so panels centred during the first
    /// build do not trigger a swap.
    /// </summary>
    private void Item_OnCenterCallback(GameObject lGo)
    {

        if (lGo != null)
        {
            if ((m_CurrentScreenType == eCustomisationPanels.Outfit && (m_Character != null)) || (m_CurrentScreenType == eCustomisationPanels.Trolley && (m_Trolley != null)))
            {
                m_PreviousItem = m_CurrentItem;
                // Resolves the item from the panel name "Gear_<id>" within the current tab's store
                // front.
                m_CurrentItem = GetStoreItem(lGo.name, m_CurrentScreenType.ToString());
                if (m_PreviousItem != m_CurrentItem)
                {
                    m_ThumbnailTransformOutfit = lGo.transform;

                    BadgeComponent lBadgeComponent = lGo.GetComponent<BadgeComponent>();
                    lBadgeComponent.OnClick();
                    m_DragTime = 0f;
                    // The swap waits for the rest of the curtain time plus 0.01 s. With a 1 s
                    // curtain and 0.3 s still in the tween, the delay is 0.71 s; right after
                    // ResetCurtains it is 1.01 s.
                    Invoke("ChangeItem_Invoke", m_CurtainTime - m_CurtainTweenTime + 0.01f);
                }
            }
        }
    }

    private void Item_OnFinishCallback()
    {        
    }

    private void Item_OnDragStartedCallback()
    {

    }

    private void Item_OnDragFinisedCallback()
    {

    }

    /// <summary>
    /// Swaps the model to m_CurrentItem. Cancelling its own pending invokes means that, after rapid
    /// scrolling, the first call to fire handles the latest item and the later queued ones are
    /// dropped.
    /// </summary>
    public void ChangeItem_Invoke()
    {
        m_CurtainCallback = null;
        SingletonMonoBehaviour<AssetBundleManager>.Instance.CancelAllInQueue(eAssetBundleType.HT2_UI);
        UiInstance.DisplayPanel("DownloadDifficulty", false);
        CancelInvoke("DownloadTestInvoke");
        CancelInvoke("ChangeItem_Invoke");
        switch (m_CurrentScreenType)
        {
            case eCustomisationPanels.Outfit:
                bool lInfowindow=true;


                // The curtain is closed here only when the bundle state is eInCache.
                if (SingletonMonoBehaviour<AssetBundleManager>.Instance.GetLoadedState(m_CurrentItem.Name) == AssetBundleManager.LoadedState.eInCache)
                {
                    CurtainOpen(false);
                    
                }
               
                // An item whose name starts with "hugolina" builds a new character when the
                // current one has CharacterIndex 0. Any other item does so when the index is 1.
                // The old object stays as m_OldCharacter until the new one completes.
                if (m_CurrentItem.Name.StartsWith("hugolina"))
                {

                    if (m_Character.CharacterIndex == 0)
                    {
                        DestroyOldCharacter();
                        m_OldCharacter = m_Character.gameObject;
                        m_Character = null;

                        m_Character = SingletonMonoBehaviour<CharacterManager>.Instance.InitUICharacter(m_CurrentItem.Name, CharacterInitCallback);
                        SetupCharacter();
                        lInfowindow = false;

                    }
                }
                else
                {
                    if (m_Character.CharacterIndex == 1)
                    {
                        DestroyOldCharacter();
                        m_OldCharacter = m_Character.gameObject;
                        m_Character = null;

                        m_Character = SingletonMonoBehaviour<CharacterManager>.Instance.InitUICharacter(m_CurrentItem.Name, CharacterInitCallback);
                        SetupCharacter();
                        lInfowindow = false;
                    }
                }
                // When the character index already fits the item, the existing character just
                // changes its item.
                if (lInfowindow)
                {
                    m_Character.ChangeItem(m_CurrentItem.Name, CharacterChangeCallback);
                }
                // One second later, shows the download notice if the model is still at zero
                // progress.
                Invoke("DownloadTestInvoke", 1f);

                break;

            case eCustomisationPanels.Trolley:
                if (SingletonMonoBehaviour<AssetBundleManager>.Instance.GetLoadedState(m_CurrentItem.Name) == AssetBundleManager.LoadedState.eInCache)
                {
                    CurtainOpen(false);
                   
                }
                m_Trolley.ChangeTrolley(m_CurrentItem.Name, TrolleyChangeCallback);
                Invoke("DownloadTestInvoke", 1f);
                break;
        }
        if (m_CurrentScreenType != eCustomisationPanels.Boost)
        {
            Item_InfoWindowContent();
        }

    }

    /// <summary>
    /// Shows the download notice when either preview model still reports Progress 0.
    /// CharacterCallbackFinish and TrolleyCallbackFinish hide it again.
    /// </summary>
    private void DownloadTestInvoke()
    {

        if ((m_Character != null && m_Character.Progress == 0) || (m_Trolley != null && m_Trolley.Progress == 0))
        {

            UiInstance.DisplayPanel("DownloadDifficulty", true);
        }
    }

    /// <summary>
    /// Places the character on the outfit plinth in its idle animation: it forces layer 19, parents
    /// it to the plinth, and sets m_OutfitHeight and m_OutfitFocalRotation.
    /// </summary>
    private void SetupCharacter()
    {
        if (m_Character != null)
        {
            m_Character.m_AnimationManager.PlayAnimationInstant(m_DefaultIdle);
            m_Character.Begin_Twitch(m_TwitchInfo);
                                    
            m_Character.gameObject.ForceLayer(19);
            Generic.ObjectAttach(m_Character.transform, m_OutfitPlinthTransform);
            m_Character.transform.localPosition = new Vector3(0f, m_OutfitHeight, 0f);
            m_Character.transform.localRotation = Quaternion.Euler(0f, m_OutfitFocalRotation, 0f);
        }
    }

    /// <summary>
    /// Adopts the loaded handler only when none is held, then places it and finishes. On failure it
    /// retries ChangeItem_Invoke on the next frame.
    /// </summary>
    private void CharacterInitCallback(CharacterHandler lCharacter, bool lSuccess)
    {
        if (lSuccess)
        {
            if (m_Character == null)
            {
                m_Character = lCharacter;
            }

            if (m_Character != null)
            {               
                SetupCharacter();
                CharacterCallbackFinish();
            }
        }
        else
        {
            this.InvokeFrameFF("ChangeItem_Invoke", 1);
        }
    }

    /// <summary>
    /// Placement runs only for a newly adopted handler, since an existing one is already on the
    /// plinth.
    /// </summary>
    private void CharacterChangeCallback(CharacterHandler lCharacter, bool lSuccess)
    {
        if (lSuccess)
        {
            if (m_Character == null)
            {
                m_Character = lCharacter;
                SetupCharacter();
            }
            CharacterCallbackFinish();
        }
        else
        {
            this.InvokeFrameFF("ChangeItem_Invoke", 1);
        }
    }

    /// <summary>
    /// When the curtain is fully closed or fully open, completes now. During Wait, Opening or
    /// Closeing it parks the step; TweenCurtain runs it only when a closing tween ends.
    /// </summary>
    private void CharacterCallbackFinish()
    {
        if (m_Transition == eTransition.Close || m_Transition == eTransition.Open)
        {
            CharacterCompleteCallback();
        }
        else
        {
            m_CurtainCallback = CharacterCompleteCallback;
        }
        UiInstance.DisplayPanel("DownloadDifficulty", false);
    }

    /// <summary>
    /// The old character is destroyed only at this point, after loading, so the swap happens out of
    /// sight before the curtain opens.
    /// </summary>
    private void CharacterCompleteCallback()
    {
        if (m_Character != null)
        {
            DestroyOldCharacter();
             m_Character.CreateCharacter();
            Item_InfoWindowContent();

            CurtainOpen(true);

        }
    }

    private void DestroyOldCharacter()
    {
        if (m_OldCharacter != null)
        {
            UnityEngine.Object.Destroy(m_OldCharacter);
            m_OldCharacter = null;
        }
    }

    /// <summary>
    /// Same flow as CharacterInitCallback: adopts the trolley when none is held, puts it on layer
    /// 19 on the plinth at m_TrolleyHeight, and retries on failure.
    /// </summary>
    private void TrolleyInitCallback(TrolleyBase lTrolley, bool lSuccess)
    {
        if (lSuccess)
        {
            if (m_Trolley == null)
            {
                m_Trolley = lTrolley;

            }

            if (m_Trolley != null)
            {
				m_Trolley.gameObject.ForceLayer(19);


				Generic.ObjectAttach(m_Trolley.transform, m_TrolleyPlinthTransform);
				m_Trolley.transform.localPosition = new Vector3 (0f, m_TrolleyHeight, 0f);


                TrolleyCallbackFinish();
            }
        }
        else
        {
            this.InvokeFrameFF("ChangeItem_Invoke", 1);
        }
    }

    /// <summary>
    /// Trolley version of CharacterChangeCallback. No placement happens here, because
    /// TrolleyInitCallback already attached the trolley.
    /// </summary>
    private void TrolleyChangeCallback(TrolleyBase lTrolley, bool lSuccess)
    {
        if (lSuccess)
        {
            if (m_Trolley == null)
            {
                m_Trolley = lTrolley;
            }
            TrolleyCallbackFinish();
        }
        else
        {
            this.InvokeFrameFF("ChangeItem_Invoke", 1);
        }
    }

    private void TrolleyCallbackFinish()
    {
        if (m_Transition == eTransition.Close || m_Transition == eTransition.Open)
        {
            TrolleyCompleteCallback();
        }
        else
        {
            m_CurtainCallback = TrolleyCompleteCallback;
        }
        UiInstance.DisplayPanel("DownloadDifficulty", false);
    }

    /// <summary>
    /// Builds the trolley, refreshes the info panel and opens the curtain.
    /// </summary>
    private void TrolleyCompleteCallback()
    {
        if (m_Trolley != null)
        {
            m_Trolley.CreateTrolley();
            Item_InfoWindowContent();

            CurtainOpen(true);

        }
    }

    #endregion
    /// <summary>
    /// Fills the name, sub-name, purchase area and power panel for m_CurrentItem on the Outfit and
    /// Trolley tabs.
    /// </summary>
    private void Item_InfoWindowContent()
    {
        if (m_CurrentScreenType != eCustomisationPanels.Boost)
        {

            Transform lButtonTransform = GetButton("ManagedButton GearBuyUpgrade").transform;
            if (lButtonTransform != null)
            {
                // Every buy sub-panel is hidden first, so that SetButtonDetails shows only the one
                // matching the item's cost.
                ClearBuyPannels(lButtonTransform.parent);
                GetLabel("ManagedLable GearName").text = LocalisationManager.Instance.GetLocalisation(m_CurrentItem.Name);
                GetLabel("ManagedLable GearSubName").text = LocalisationManager.Instance.GetLocalisation(m_CurrentItem.Name + "_sub");

                // The eInCache state shows the Download panel in place of Purchase, and no buy
                // button is set up.
                if (SingletonMonoBehaviour<AssetBundleManager>.Instance.GetLoadedState(m_CurrentItem.Name) == AssetBundleManager.LoadedState.eInCache)
                {
                    DisplayPanel("Download", true);

                    DisplayPanel("Purchase", false);
                }
                else
                {
                    DisplayPanel("Purchase", true);
                    DisplayPanel("Download", false);

                    bool lBuyVisibility = SetButtonDetails(lButtonTransform, m_CurrentItem, Item_BuyCallback);
                    SetButtonLable(lButtonTransform, "BuyUpgradeLabel", LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Buy.ToString()));


                }

                ItemOutfitPower lItemOutfitPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.FindItem(m_CurrentItem.Name);

                if (lItemOutfitPower != null)
                {
                    DisplayPower(lItemOutfitPower, true);
                }
                else
                {
                    DisplayPower(null, false);
                }
            }
        }
    }

    #region Button Callbacks
    /// <summary>
    /// Writes the settings keys that SetupRadialMenu reads back as the current item. Outfit also
    /// stores the character index and needs a live character; any other tab writes the Trolley key.
    /// </summary>
    public void Item_EquipCallback()
    {
        if (m_CurrentItem != null)
        {
            if (m_CurrentScreenType == eCustomisationPanels.Outfit)
            {
                if (m_Character != null)
                {
                    User.Instance.SetSettingCloud("Outfit_Character", m_Character.CharacterIndex);

                    User.Instance.SetSettingCloud(string.Format("Outfit_{0}", eCustomisationPanels.Outfit.ToString()), m_CurrentItem.Name);

                    MetricsManager.LogEventWithParameters("Cosmetic_Equip", new Dictionary<string, string>() { { "Screen", m_CurrentScreenType.ToString() }, { m_Character.CharacterName, m_CurrentItem.Name } });
                }
            }
            else
            {
                User.Instance.SetSettingCloud(string.Format("Outfit_{0}", eCustomisationPanels.Trolley.ToString()), m_CurrentItem.Name);
                MetricsManager.LogEventWithParameters("Cosmetic_Equip", new Dictionary<string, string>() { { "Screen", m_CurrentScreenType.ToString() }, { "Trolley", m_CurrentItem.Name } });
            }
        }
    }

    /// <summary>
    /// Starts a purchase of the centred item. The grid panel is captured first, so Purchase updates
    /// the panel that was current when buying began.
    /// </summary>
    public void Item_BuyCallback()
    {
        m_ThumbnailTransform = m_ThumbnailTransformOutfit;
        StoreManager.Instance.Purchase(m_CurrentItem, 
            (lPurchasedItem) =>
            {
                Purchase(m_CurrentItem, m_CurrentScreenType.ToString(), false);

                // The purchase sound is chosen from the first cost of the purchased item: coins,
                // or otherwise gems.
                if (lPurchasedItem.Costs[0] is CoinPackage)
                {
                    m_CoinPurchase.PlayClip();
                  
                }
                else
                {

                    m_GemPurchase.PlayClip();
                }

                // Interface updates happen only if the screen is still open when the purchase
                // completes. They refresh the info panel, mark the panel as owned and, on the
                // Outfit tab, play the Purchase animation.
                if (IsScreenActive)
                {
                    m_PreviousItem = null;
                    Item_InfoWindowContent();
                    m_ThumbnailTransformOutfit.FindChild("Tick").gameObject.SetActive(true);

                    UITexture lMaterial = m_ThumbnailTransformOutfit.GetComponentInChildren<UITexture>();

                    if (lMaterial != null)
                    {
                        lMaterial.shader = m_ItemOwnedShader;
                    }

                    if (m_CurrentScreenType == eCustomisationPanels.Outfit)
                    {
                        PlayActionAnimation("Purchase");
                    }
                    SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallengeTriple("A_StarSalesman", "Rank{0}_StarSalesman");

                }
            },null );
    }
    #endregion
    #region StoreBuy

    /// <summary>
    /// Hides the token, social-login and free-item panels. Each of these children must exist, or
    /// the call throws.
    /// </summary>
    private void ClearBuyPannels(Transform lRoot)
    {
        lRoot.FindChild("Tokens").gameObject.SetActive(false);
        GetButton("ManagedButton FacebookItem").gameObject.SetActive(false);        
        lRoot.FindChild("FreeItem").gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets up the buy button from the item's first cost. Owned items hide the button and return
    /// true; every other path returns false.
    /// </summary>
    private bool SetButtonDetails(Transform lButtonTransform, StoreItem lStoreItem, EventDelegate.Callback lBuyCallback)
    {
        
        bool lTokenTutorial = false;
        // CheckOwned is true for an item with no costs, so Costs[0] below always has an element.
        if (CheckOwned(lStoreItem))
        {
            lButtonTransform.gameObject.SetActive(false);
            return true;
        }

        
        if (lStoreItem.Costs[0] is FacebookPackage)
        {

            GetButton("ManagedButton FacebookItem").gameObject.SetActive(true);
        }
        else
        {
            Transform lBuyTransform = lButtonTransform.FindInChildren("PriceInfo");
            // All price children are hidden before the one label and icon that apply are turned on
            // again.
            Generic.HideChildren(lBuyTransform);
            if (SingletonMonoBehaviour<CharacterManager>.Instance.CheckGift(lStoreItem))
            {
                lBuyTransform.FindChild("Label Collect").gameObject.SetActive(true);
                lTokenTutorial = true;
            }
            else if (lStoreItem.Costs[0] is CoinPackage)
            {
                if (((CoinPackage)(lStoreItem.Costs[0])).Coins == 0)
                {
                    lBuyTransform = lButtonTransform.parent.FindInChildren("FreeItem");
                    lBuyTransform.gameObject.SetActive(true);
                }
                else
                {
                    // For example, a cost of 250 coins without a discount fills "Label Cost" with
                    // "250", shows the coin icon and enables the button.
                    SetOutfitCost(lBuyTransform, ((CoinPackage)(lStoreItem.Costs[0])).Coins.ToString(), lStoreItem.IsDiscounted);
                    SetButtonIcon(lBuyTransform, "Icon_Graphic_Coin");
                    lTokenTutorial = true;
                }

            }
            else if (lStoreItem.Costs[0] is GemPackage)
            {
                if (((GemPackage)(lStoreItem.Costs[0])).Gems == 0)
                {
                    lBuyTransform = lButtonTransform.parent.FindInChildren("FreeItem");
                    lBuyTransform.gameObject.SetActive(true);
                }
                else
                {
                    SetOutfitCost(lBuyTransform, ((GemPackage)(lStoreItem.Costs[0])).Gems.ToString(), lStoreItem.IsDiscounted);
                    SetButtonIcon(lBuyTransform, "Icon_Graphic_Gem");
                    lTokenTutorial = true;
                }
            }
            else if (lStoreItem.Costs[0] is TokenPackage)
            {
                int lCount = 0;
                User.Instance.GetSetting(string.Format("Token_{0}", lStoreItem.Name), out lCount);
                lBuyTransform = lButtonTransform.parent.FindInChildren("Tokens");
                // Shows progress as owned tokens over required tokens, for example "3/5". The buy
                // button stays hidden.
                SetButtonLable(lBuyTransform, "Label Tokens", string.Format("{0}/{1}", lCount.ToString(), ((TokenPackage)(lStoreItem.Costs[0])).Tokens.ToString()));
                SetButtonIcon(lBuyTransform, "Chip_" + lStoreItem.Name);
                lBuyTransform.gameObject.SetActive(true);
                TokenTutorialCheck();

            }
           
        }
        // Only gift, non-zero coin and non-zero gem costs show the buy button. Free, token and
        // social-login costs rely on their own panels.
        if (lTokenTutorial)
        {
            UIButton lButton = lButtonTransform.GetComponent<UIButton>();
            if (lButton != null)
            {
                // The click list is replaced rather than appended to, so repeated refreshes do not
                // stack buy handlers.
                lButton.onClick = new List<EventDelegate>() { new EventDelegate(lBuyCallback) };
            }
            lButtonTransform.gameObject.SetActive(true);
        }
        else
        {
            lButtonTransform.gameObject.SetActive(false);
        }
        return false;
    }

    /// <summary>
    /// Uses the child named "Sprite Icon".
    /// </summary>
    private void SetButtonIcon(Transform lRoot, string lIconName)
    {
        SetButtonIcon(lRoot, "Sprite Icon", lIconName);
    }
    /// <summary>
    /// The named child must exist, unlike in SetButtonLable.
    /// </summary>
    private void SetButtonIcon(Transform lRoot, string lSpriteName, string lIconName)
    {
        Transform lIcon = lRoot.FindChild(lSpriteName);
        UiInstance.SetSprite(lIcon.GetComponent<UISprite>(), lIconName);
        lIcon.gameObject.SetActive(true);
    }


    /// <summary>
    /// A missing child is skipped without error.
    /// </summary>
    private void SetButtonLable(Transform lRoot, string lLabelName, string lContent)
    {
        Transform lLabel = lRoot.FindChild(lLabelName);
        if (lLabel != null)
        {
            lLabel.GetComponent<UILabel>().text = lContent;
            lLabel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Discounted items show the cost in "Label DiscountCost"; all others use "Label Cost".
    /// </summary>
    private void SetOutfitCost(Transform lRoot, string pCost, bool pIsDiscount)
    {
        if (pIsDiscount)
        {
            SetButtonLable(lRoot, "Label DiscountCost",  pCost);
        }
        else
        {
            SetButtonLable(lRoot, "Label Cost", pCost);
        }
    }

    #endregion
    /// <summary>
    /// Plays the action only when the controller is in the default idle, and queues the idle to
    /// follow it.
    /// </summary>
    private void PlayActionAnimation(string lAnimationName)
    {

        if (SingletonMonoBehaviour<HugoController>.Instance.IsAnimationPlaying(m_DefaultIdle))
        {
            SingletonMonoBehaviour<HugoController>.Instance.PlayAnimation(lAnimationName);
            SingletonMonoBehaviour<HugoController>.Instance.PlayAnimationQueued(m_DefaultIdle);
        }
    }

    /// <summary>
    /// Turns a panel name into an item. "Gear_426" gives id 426, which is looked up in the named
    /// front. A name without an underscore or a number after it makes the parse throw.
    /// </summary>
    private StoreItem GetStoreItem(string lName, string lCurrentCatagory)
    {
        string[] lArray = lName.Split('_');
        int lId = int.Parse(lArray[1]);
        return StoreManager.Instance.GetStoreItem(lId, StoreManager.Instance.GetStoreFront(lCurrentCatagory));
    }

    /// <summary>
    /// Repeated calls within one frame collapse into a single unload on the next frame.
    /// </summary>
    public void ClearUpAssets()
    {
        if (!this.CheckInvokeFF("ClearUpInvoke"))
        {
            this.InvokeFrameFF("ClearUpInvoke", 1);
        }
        
    }
    public void ClearUpInvoke()
    {

      Resources.UnloadUnusedAssets();
        
    }

    /// <summary>
    /// Logs the purchase. The outfit event is keyed by the character name, so the Outfit tab needs
    /// a live m_Character.
    /// </summary>
    private void Purchase(StoreItem lStoreItem, string lCurrentCatagory, bool lUpgrade)
    {
        MetricsManager.LogGoogleEvent("Purchase", lCurrentCatagory, lStoreItem.Name, (long)lStoreItem.ItemId);
        if (m_CurrentScreenType == eCustomisationPanels.Outfit)
        {

            MetricsManager.LogEventWithParameters("Purchase", new Dictionary<string, string>() { { "Item_" + m_Character.CharacterName, lStoreItem.Name } });
        }
        else
        {
            MetricsManager.LogEventWithParameters("Purchase", new Dictionary<string, string>() { { "Item_" + lCurrentCatagory, lStoreItem.Name } });
        }

        if (!lUpgrade)
        {
            if (m_ThumbnailTransform != null)
            {
                m_ThumbnailTransform.FindChild("Label Discount").gameObject.SetActive(false);
                m_ThumbnailTransform.FindChild("Sprite DailyEvent").gameObject.SetActive(false);
                m_ThumbnailTransform = null;
            }
        }
    }

    /// <summary>
    /// Parses the number after the first underscore in the name of the button that was clicked, for
    /// example "Upgrade_2" gives 2.
    /// </summary>
    private int UpgradeIndex()
    {
        string[] lName = UIButton.current.name.Split('_');
        return int.Parse(lName[1]);
    }

    public void ShowMiniStore()
    {
        ShopMain.Instance.ShowMenu();
    }

    /// <summary>
    /// Accepts drags only while the curtain is in Wait or Open. A horizontal drag of 30 pixels
    /// turns the plinth by -15 degrees and sets two seconds of drag spin.
    /// </summary>
    public void OnDrag(Vector2 delta)
    {

        // Stored before the change, so RotationCLicker and the momentum step measure this drag.
        m_OldRotation = m_Rotation;

        if (m_Transition == eTransition.Wait || m_Transition == eTransition.Open)
        {
            m_Rotation.y -= delta.x / 2;
            m_DragTime = 2f;
            m_Drag = true;
        }


    }

    /// <summary>
    /// Starts an opening or closing tween. The timer restarts at the full curtain time even when
    /// that direction is already running. The sound plays only when the direction changes, and any
    /// spin momentum is stopped.
    /// </summary>
    private void CurtainOpen(bool lOpen)
    {
        m_CurtainTweenTime = m_CurtainTime;
        if (lOpen)
        {
            if (m_Transition != eTransition.Open && m_Transition != eTransition.Opening)
            {
                m_Transition = eTransition.Opening;
                m_CurtainAudio.PlayClip();
            }
        }
        else
        {
            if (m_Transition != eTransition.Close && m_Transition != eTransition.Closeing)
            {
                m_Transition = eTransition.Closeing;
                m_CurtainAudio.PlayClip();
            }
        }
        m_DragTime = 0f;
        m_Drag = false;
    }

    /// <summary>
    /// Runs the tween from LateUpdate and writes the offset to the curtain material on every call.
    /// </summary>
    private void TweenCurtain()
    {
        switch (m_Transition)
        {
            case eTransition.Opening:
                m_CurtainTweenTime -= Time.deltaTime;
                if (m_CurtainTweenTime <= 0)
                {
                    m_Transition = eTransition.Open;
                    m_MaterialOffset.x = -.5f;
                }
                else
                {
                    // Progress is 1 - t/T. With T = 1 s and t = 0.25 s, Evaluate(0.75) is used; on
                    // a linear curve that gives an offset of -0.375, heading toward fully open at
                    // -0.5.
                    m_MaterialOffset.x = -m_CurtainTween.Evaluate(1 - (1 / m_CurtainTime) * m_CurtainTweenTime) * .5f;

                }


                break;
            case eTransition.Closeing:
                m_CurtainTweenTime -= Time.deltaTime;
                if (m_CurtainTweenTime <= 0)
                {

                    m_Transition = eTransition.Close;
                    m_MaterialOffset.x = 0;

                    // The parked completion step runs once, only when a closing tween ends, and is
                    // then cleared.
                    if (m_CurtainCallback != null)
                    {
                        m_CurtainCallback();
                        m_CurtainCallback = null;
                    }
                }
                else
                {
                    // Uses t/T directly, so the offset moves from -0.5 × curve(1) toward 0, the
                    // closed position.
                    m_MaterialOffset.x = -m_CurtainTween.Evaluate((1 / m_CurtainTime) * m_CurtainTweenTime) * .5f;
                }

                break;
        }
        m_Curtain.mainTextureOffset = m_MaterialOffset;
    }

    /// <summary>
    /// Sets the curtain at once with no tween: true gives the closed state (offset 0, Close), and
    /// false the open state (offset -0.5, Open).
    /// </summary>
    private void ResetCurtains(bool lOpen)
    {
        if (lOpen)
        {
            m_MaterialOffset.x = 0;
            m_MaterialOffset.y = 0;
			m_Transition = eTransition.Close;


        }
        else
        {
            m_MaterialOffset.x = -.5f;
            m_MaterialOffset.y = 0;
            m_Transition = eTransition.Open;
        }
        m_Curtain.mainTextureOffset = m_MaterialOffset;
        m_CurtainTweenTime = 0;
    }

    public void SwipeTopWheelStart()
    {
       
    }

    public void SwipTopeWheelTick()
    {
       
    }

    public void SpinToTutorialHat()
    {
       
    }

    /// <summary>
    /// Acts only when the current item has id 426. It advances the purchase tutorial and re-parents
    /// its blackout under the tutorial screen, on that screen's layer, switching it off around the
    /// move.
    /// </summary>
    public void SwipeBottomWheelTick()
    {
      



        if (m_CurrentItem != null && m_CurrentItem.ItemId == 426)
        {
           

            if (m_TutorialPush)
            {


                PurchaseTutorial.TutorialStep lStep = UISingletonScreen<PurchaseTutorial>.Instance.GetCurrentStep();


                UIUtil.SetDepthRecursiveOnPanels(lStep.panel, -50);
                m_TutorialPush = false;
            }

            UISingletonScreen<PurchaseTutorial>.Instance.NextStep();
            
            UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(false);
            Generic.ObjectAttach(UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.transform, UISingletonScreen<PurchaseTutorial>.Instance.transform);
            UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.layer = UISingletonScreen<PurchaseTutorial>.Instance.gameObject.layer;
            UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(true);
        }

    }

    /// <summary>
    /// Counts a token item as owned once the saved "Token_&lt;name&gt;" count reaches the required
    /// tokens, for example 5 of 5.
    /// </summary>
    private bool TokenStatus(StoreItem lStoreItem)
    {

       
        if (lStoreItem != null && lStoreItem.Costs[0] is TokenPackage)
        {
            int lAmount = 0;
            User.Instance.GetSetting(string.Format("Token_{0}", lStoreItem.Name), out lAmount);
            if (lAmount >= ((TokenPackage)(lStoreItem.Costs[0])).Tokens)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Shows the token tutorial once. The flag is saved before showing it, so later calls skip it.
    /// </summary>
    private void TokenTutorialCheck()
    {
        bool bRun =false;
       
        User.Instance.GetSetting("TutorialToken", out bRun);

        if (!bRun)
        {
            User.Instance.SetSettingCloud("TutorialToken", true);
            TokenTutorialCallback();
        }

    }

    public void TokenTutorialCallback()
    {
        UISingletonScreen<TokenTutorial>.Instance.ShowMenu();
    }
    #region Power

    /// <summary>
    /// Shows only the first power of the item. ScoreMultiplier hides the amount, and other powers
    /// show "+" and the value, for example "+3". With lShow false the panel is just hidden.
    /// </summary>
    private void DisplayPower(ItemOutfitPower lItemOutfitPower, bool lShow)
    {
        if (lShow)
        {
            UIPanel lPanel = GetPanel("Power");
            if (lPanel != null)
            {
                Transform lPanelTrans = lPanel.transform.FindInChildren("Sprite Power");
                if (lPanelTrans != null)
                {
                    UiInstance.SetSprite(lPanelTrans.GetComponent<UISprite>(), SingletonMonoBehaviour<OutfitPowerManager>.Instance.FindIcon(lItemOutfitPower.m_Powers[0].m_PowerType));
                }

                lPanelTrans = lPanel.transform.FindInChildren("Amount");
                if (lPanelTrans != null)
                {
                    if (lItemOutfitPower.m_Powers[0].m_PowerType == eOutfitPower.ScoreMultiplier)
                    {
                        lPanelTrans.gameObject.SetActive(false);
                    }
                    else
                    {
                        lPanelTrans.gameObject.SetActive(true);
                        lPanelTrans = lPanel.transform.FindInChildren("Label Amount");
                        if (lPanelTrans != null)
                        {
                            lPanelTrans.GetComponent<UILabel>().text = "+" + lItemOutfitPower.m_Powers[0].m_Value.ToString();
                        }
                    }

                }

                lPanelTrans = lPanel.transform.FindInChildren("Label PowerDescription");
                if (lPanelTrans != null)
                {
                    lPanelTrans.GetComponent<UILabel>().text = LocalisationManager.Instance.GetLocalisation("PowerDescription_" + lItemOutfitPower.m_Powers[0].m_PowerType.ToString());
                }

            }
        }

        DisplayPanel("Power", lShow);
    }

    #endregion

    public void FacebookLoginCallback()
    {
        HugoFacebookMgr.Instance.BeginFacebookLogin(_FacebookCallback);
    }

    /// <summary>
    /// Refreshes the info panel after the login attempt, whatever its result, since ownership of
    /// social-login items depends on it.
    /// </summary>
    private void _FacebookCallback(bool lSuccess)
    {
        Item_InfoWindowContent();
    }

    /// <summary>
    /// The checks run in order and stop at the first true one, so Costs[0] is read only when at
    /// least one cost exists.
    /// </summary>
    private bool CheckOwned(StoreItem lItem)
    {


        return User.Instance.CheckPurchase(lItem.ItemId)
            || lItem.Costs.Length == 0
            || (lItem.Costs[0] is FacebookPackage && HugoFacebookMgr.Instance.HasFBLoggedInEver)
            || TokenStatus(lItem);




    }

    /// <summary>
    /// Equips the current item when it is owned and its bundle state is not eInCache. The Boost tab
    /// has no item to save.
    /// </summary>
    private void SaveItem()
    {
        if (m_CurrentScreenType != eCustomisationPanels.Boost && m_CurrentItem != null)
        {
            AssetBundleManager.LoadedState LoadedState = SingletonMonoBehaviour<AssetBundleManager>.Instance.GetLoadedState(m_CurrentItem.Name);

            if (CheckOwned(m_CurrentItem) && LoadedState != AssetBundleManager.LoadedState.eInCache)
            {
                Item_EquipCallback();
            }
        }
    }

    private delegate void CurtainCallback();

    /// <summary>
    /// The declaration order gives the indices into m_ItemPenels: Trolley 0, Outfit 1.
    /// </summary>
    private enum eCustomisationPanels
    {
        Trolley,
        Outfit,
        Boost,
        None
    }

    /// <summary>
    /// Curtain states. Close and Open are settled, Opening and Closeing are tweening, and Wait is
    /// the starting value.
    /// </summary>
    private enum eTransition
    {
        Wait,
        Opening,
        Open,
        Closeing,
        Close
    }
}

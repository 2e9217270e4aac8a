/*
 * Base screen for a shop that fills a single UITable grid with store item tiles according to the
 * selected tab. SelectTab sends each tab to a populate method, and a rebuild of the same tab
 * happens only when it is forced. The boosts and currency builders read StoreManager storefronts,
 * create each tile through _CreateTile followed by the tile's Init, and finish with ResetList to
 * lay out and rewind the grid. Buy buttons are wired through SetupBuyButtonFull, so a click passes
 * the StoreItem either to PurchaseCallback or to the button's existing handler, with a spend sound
 * chosen by cost type. HideMenu notifies OnHidden and then destroys all grid children.
 */
using EvneDor.Invitation;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.MiderelTrollRace2.Invitation.Rewards;

public abstract partial class ShopBase : UIScreen
{
	/// <summary>
	/// These meta tags mark the currency storefront items that belong to the gems section and the
	/// coins section.
	/// </summary>
	public const string kTag_ShopTag_Coins = "ShopTab_Coins";
	public const string kTag_ShopTag_Gems = "ShopTab_Gems";
    
	[Header("Global")]
    public UITable m_storeGrid;
    public GameObject m_shopItemPrefab;
    public GameObject m_StoreItemTemplate;
    public GameObject m_storeHeadingPrefab;
    public GameObject m_iapPackTemplate;
    [SerializeField]
    protected UIScrollView m_GridScrollView;
    public string[] m_TieredIAP;

    [Header("China Build")]
    public GameObject m_InfoTabRoot;
    public GameObject m_InfoButton;
    public string[] m_TieredIAPChina;
    public GameObject m_ChinaTelecomButtonsRoot;
    [Header("Sounds")]
	public AudioClip m_coinsSpendSound;
	public AudioClip m_gemsSpendSound;
	public AudioClip m_iapSpendSound;
    
    // the delegate for when this shop fades out completely
    public Action<ShopBase> OnHidden;
    
    public enum ETabs
    {
        Boosts,
        CurrencyCoins,
        CurrencyGems,
		Info,
		None,
    };
    /// <summary>
    /// None means no tab has been built yet, so the first SelectTab with a real tab always
    /// populates.
    /// </summary>
    protected ETabs m_CurrentTab = ETabs.None;
    /// <summary>
    /// When set, ShowMenu_InvokeNextFrame leaves the UICenterOnChild scripts enabled.
    /// </summary>
    protected bool m_RestorePanel = false;
    
	//
	//-------------------------------------------------------------8<----------------------------------------------------------------------
	//       Code
	//

    public override void ShowMenu () {
        base.ShowMenu();
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        // there is restore panel transitions in place of items getting center on focused when showing
        if (m_RestorePanel) return;    

        // Inactive children are included, so centering is turned off for every tile, including
        // ones not yet shown.
        UICenterOnChild[] scripts = GetComponentsInChildren<UICenterOnChild>(true);
        
        for ( int i=0; i<scripts.Length; i++ )
            scripts[i].enabled = false;
    }

    public override void Start ()
    {
        base.Start();
    }

    void DestroyTabButton(GameObject lRoot) {
        if (lRoot) {
			// The object is detached before Destroy because Destroy only takes effect at the end
			// of the frame, and until then the object would still count as a child of its old
			// parent.
			lRoot.transform.parent = null;
			Object.Destroy(lRoot);
		}
    }

    /// Hide 
    ///////////////////
    public override void HideMenu()
    {
        base.HideMenu();
        // Listeners are notified before the grid children are destroyed.
        if (null != OnHidden) OnHidden(this);
        if (m_storeGrid) {
            Generic.DestroyChildren(m_storeGrid.gameObject);
        }
    }

    /// Tabs
    ////////////////
    protected virtual void SelectTab(ETabs tab, bool forceRebuild = false)
    {
        // Selecting the current tab again does nothing unless forceRebuild asks for a rebuild.
        if(m_CurrentTab == tab && forceRebuild == false) return;
        
        switch(tab)
        {
        case ETabs.Boosts:
            PopulateBoostsTab(m_storeGrid);
            break;
        case ETabs.CurrencyCoins:
		// Both currency tabs build the same list: gems first, which clears the grid, then coins
		// appended without clearing.
		case ETabs.CurrencyGems:
			PopulateShopTab(m_storeGrid, true, kTag_ShopTag_Gems);
			PopulateShopTab(m_storeGrid, false, kTag_ShopTag_Coins);
            break;
        case ETabs.Info:
            PopulateInfoTab(m_storeGrid);
            break;
        }
        
        // The tab is recorded even for None, which builds nothing.
        m_CurrentTab = tab;
    }
    
    void ResetTab()
    {
        // Removes every tile and hides the info panel, so each tab starts from an empty grid.
        Generic.DestroyChildren(m_storeGrid.gameObject);
        
		if(m_InfoTabRoot)
			m_InfoTabRoot.SetActive(false);
    }
    
    void PopulateInfoTab(UITable lStoreGrid)
    {
        ResetTab();
       
		// Determine if this is a China telecom build. If it is we display the China telecom purchase buttons.
		bool isChinaTelecom = SingletonMonoBehaviour<MyGamezSDKHelper>.Instance.GetOperator() == "ChinaTelecom";
        // The China telecom buttons root is shown or hidden on every visit to the info tab, so it
        // has to be assigned.
        m_ChinaTelecomButtonsRoot.SetActive(isChinaTelecom);

        m_InfoTabRoot.SetActive(true);
    }
    
    void PopulateShopTab(UITable lStoreGrid, bool lClearItems, params string[] lAnyShopTag)
    {
        if(lClearItems)
        {
            ResetTab();
        }
        
		var lStoreFront = StoreManager.Instance.GetStoreFront("Currency");
		if (lStoreFront == null)
		{
			return;
		}
        
        // Keeps only the items that carry at least one of the given meta tags. For example, a call
        // with only ShopTab_Gems skips an item tagged only ShopTab_Coins.
        var lCurrencyItems = lStoreFront.Items.Where(lItem => lItem.GetMetaTags().Any(lMetaTag => lAnyShopTag.Contains(lMetaTag))).ToArray();
        StoreItemTile lTile = null;
        
        for(int i = 0; i < lCurrencyItems.Length; ++i)
        {
            StoreItem lItem = lCurrencyItems[i];
            
            if (lItem.ItemEnabled)
            {
                bool lCreateTile = true;
                
                // Exclude coin items that don't specifically state that they should be
                // displayed inside the tutorial at the present time.
                if (lItem.Rewards.Any(lReward => lReward.GetType() == typeof(ObjectTagRewardPackage)))
                {
                    // Only the first ObjectTagRewardPackage counts. An item tagged Tutorial is
                    // hidden unless the purchase tutorial screen exists and reports that its
                    // tutorial is active.
                    var itemTag = lItem.Rewards.First(lReward => lReward.GetType() == typeof(ObjectTagRewardPackage)) as ObjectTagRewardPackage;
                    if (itemTag.Tag == "Tutorial" &&
                        (UISingletonScreen<PurchaseTutorial>.Instance == null ||
                         !UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialActive()))
                    {
                        lCreateTile = false;
                    }
                }
                
                if (lCreateTile)
                {
                    // The tile is named from the Currency_{0} pattern with the item id.
                    lTile = _CreateTile(m_StoreItemTemplate, lItem, lItem.Name, "Currency_{0}", lStoreGrid);
                    lTile.Init(lItem, lStoreFront.Name, null);
                }
            }
        }
        
        // Re-lays the grid even when no tile was added; it is skipped only when the storefront is
        // missing, because that case returns early.
        ResetList(lStoreGrid);
    }
    
    public void PopulateBoostsTab(UITable lStoreGrid)
    {
        ResetTab();
        
		StoreItemTile lTile = null;
        StoreFront lStoreFront = null;
        
        lStoreFront = StoreManager.Instance.GetStoreFront("Boosts");
        if (lStoreFront != null)
        {
            for (int i = 0; i < lStoreFront.Items.Length; i++)
            {
           		// Disabled boost items get no tile.
           		if (lStoreFront.Items[i].ItemEnabled)
                {
            		lTile = _CreateTile(m_StoreItemTemplate, lStoreFront.Items[i], lStoreFront.Items[i].Name, "Boosts_{0}", lStoreGrid);
					lTile.Init(lStoreFront.Items[i], lStoreFront.Name, null);
                }
            }
        }
        
        lStoreFront = StoreManager.Instance.GetStoreFront("Upgrades");
        if (lStoreFront != null)
        {
            int lCurrentUpgradeLevel = 0;
            StoreItem lItemToDisplay = null;
            
            // Walks every pickup from Hugo up to, but not including, Count, and reads the user's
            // saved level from the setting Upgrade_ followed by the pickup name.
            for(ePickups lPickup = ePickups.Hugo; lPickup < ePickups.Count; ++lPickup)
            {
                SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format("Upgrade_{0}", lPickup.ToString()), out lCurrentUpgradeLevel);
                
                // Get the next upgrade to show.
                lItemToDisplay = StoreManager.Instance.FindItemUpgrade(lStoreFront, lPickup.ToString(), lCurrentUpgradeLevel + 1);
                // If the next level is missing, the lookup steps down through lower levels. For
                // example, a saved level of 3 looks up 4 and, if that is missing, tries 2, then 1,
                // then 0.
                while(lItemToDisplay == null && lCurrentUpgradeLevel > 0)
                {
                    --lCurrentUpgradeLevel;
                    lItemToDisplay = StoreManager.Instance.FindItemUpgrade(lStoreFront, lPickup.ToString(), lCurrentUpgradeLevel);
                }
                
                if ((lItemToDisplay != null) && lItemToDisplay.ItemEnabled)
                {
                    lTile = _CreateTile(m_StoreItemTemplate, lItemToDisplay, lPickup.ToString(), "Upgrade_{0}", lStoreGrid);
					lTile.Init(lItemToDisplay, lStoreFront.Name, null);
                    // The tile is renamed to the plain pickup name after Init, replacing the
                    // Upgrade_ id name that _CreateTile gave it.
                    lTile.gameObject.name = lPickup.ToString();
                }
                else
                {		
                    // A pickup with no usable item is logged and left without a tile.
                    MoonBug.Log(string.Format("[Shop] Failed to find upgrade StoreItem for {0} ", lPickup), false);
                }
            }
        }
        
        ResetList(lStoreGrid);
    }

    void ResetList(UITable lStoreGrid) {
        // After the table is repositioned, an FFGrid on the same object, when present, is rewound
        // and told that a new list was loaded.
        lStoreGrid.Reposition();
        FFGrid lWrapGrid = lStoreGrid.GetComponent<FFGrid>();
        if (lWrapGrid != null) {
            lWrapGrid.ResetPosition();
            lWrapGrid.NewList();
        }
    }

    /// <summary>
    /// Adds a heading tile to the main grid on the grid's layer, with its label localised from
    /// itemName.
    /// </summary>
    void SetupTitle(GameObject lPrefab, string itemName)
    {    
        GameObject lTile = Object.Instantiate(lPrefab) as GameObject;
        UIUtil.SetLayerRecursive(lTile, m_storeGrid.transform.gameObject.layer);
        lTile.name = string.Format("Upgrades{0}", itemName);
        Transform lTransform = lTile.transform;
        Generic.ObjectAttach(lTransform, m_storeGrid.transform);
        lTile.GetComponentInChildren<UILabel>().text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(itemName);
    }

    public void SetupBuyButtonFull(UIButton lButtonRoot, StoreItem lStoreItem, string lStoreFrontName, PriceRewardLabel lPriceLabel = null) {
        if (lButtonRoot == null) {
            return;
        }

        EventDelegate lClickDelegate = null;

        // A button that already has a click handler keeps its first target and method, and only
        // its argument is replaced; a button with no handler is routed to PurchaseCallback on this
        // shop.
        if (lButtonRoot.onClick == null || lButtonRoot.onClick.Count == 0)
            lClickDelegate = new EventDelegate(this, "PurchaseCallback");
        else
            lClickDelegate = new EventDelegate(lButtonRoot.onClick[0].target, lButtonRoot.onClick[0].methodName);

        // We only have one parameter (for now).
        lClickDelegate.parameters[0].value = lStoreItem;
        // Replaces the whole click list, so only this delegate fires.
        lButtonRoot.onClick = new List< EventDelegate > { lClickDelegate };

        // Apply button sounds.
        SetupBuyButtonSounds(lButtonRoot, lStoreItem);

        // Show price.
        if (lPriceLabel != null)
        {
            lPriceLabel.SetFromItem(lStoreItem);
        }
    }

    public void SetupBuyButtonSounds(UIButton lButtonRoot, StoreItem lStoreItem) 
    {
		if(lButtonRoot == null)
		{
			return;
		}
		
		UIPlaySound lPlaySound = lButtonRoot.GetComponentInChildren<UIPlaySound>();
        if (lPlaySound != null)
		{
			// The sound is chosen from the first cost only; any other cost type leaves the clip
			// unchanged.
			if ( lStoreItem.Costs[0] is CoinPackage ) {
				lPlaySound.audioClip = m_coinsSpendSound;
			} else if ( lStoreItem.Costs[0] is GemPackage ) {
				lPlaySound.audioClip = m_gemsSpendSound;
			} else if ( lStoreItem.Costs[0] is InAppPurchaseCost ) {
				lPlaySound.audioClip = m_iapSpendSound;
			}
		}
    }

    public void PurchaseCallback(StoreItem lItem) {
        // Completion of the purchase is reported to OnPurchaseComplete.
        StoreManager.Instance.Purchase(lItem, OnPurchaseComplete, null);
    }
    
    public virtual void OnMoreInfo() {
        UISingletonScreen<DisclaimerPopup>.Instance.ShowMenu();
    }

    /// <summary>
    /// Does nothing by default; derived shops may override it.
    /// </summary>
    public virtual void OnMoreGamez() {
    }

    /// <summary>
    /// With a prefab, clones it onto the grid's layer and names it from lNamePrefix with the item
    /// id, or from itemName when there is no item. Without a prefab, it looks for an existing grid
    /// child under that same name instead. Returns null when no tile is found.
    /// </summary>
    StoreItemTile _CreateTile(GameObject lPrefab, StoreItem lStoreItem, string itemName, string lNamePrefix, UITable lStoreGrid) {
        GameObject lTile = null;
        Transform lTransform = null;
        if (lPrefab != null) {
            lTile = Object.Instantiate(lPrefab) as GameObject;
            UIUtil.SetLayerRecursive(lTile, lStoreGrid.transform.gameObject.layer);
            if (lStoreItem != null) {
                lTile.name = string.Format(lNamePrefix, lStoreItem.ItemId);
            }
            else {
                lTile.name = itemName;
            }
            lTransform = lTile.transform;
            Generic.ObjectAttach(lTransform, lStoreGrid.transform);
        }
        else {
            if (lStoreItem != null) {
                lTransform = lStoreGrid.transform.FindChild(string.Format(lNamePrefix, lStoreItem.ItemId));
            }
            else {
                lTransform = lStoreGrid.transform.FindChild(itemName);
            }
            if (lTransform != null) {
                lTile = lTransform.gameObject;
            }
        }
        
        if (lTile != null) {
            // The tile is activated so that both a fresh clone and a hidden existing child become
            // visible.
            lTile.SetActive(true);
            return lTile.GetComponent<StoreItemTile>();
        }
        return null;
    }
}

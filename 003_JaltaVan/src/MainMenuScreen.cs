/*
 * Runs the main menu. ShowMenu refreshes the advert button, the stored app version, the one-time
 * popup queue, gift badges, tutorial-gated content, the best score and the frontend cutscene.
 * While the screen is active, Update rechecks adverts each minute, shows or hides the flash sale
 * and promo tiles with their timers, and handles cloud actions. A cloud download sets m_ResetMenu,
 * which Update turns into a hide and reshow. Starting a run plays the GameIntro cutscene;
 * IntroLoad_Callback pauses it while PlayEndless finishes track setup over several frames, then
 * resumes it, and IntroCutsceneEndCallback starts the endless game and schedules cleanup.
 */
using System.Collections;
using EvneDor.Bulletin.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Core;
using BrivaRo.Adverts;
using UnityEngine;
using System;
using System.Collections.Generic;
using EvneDor;
using LoggingSystem;

/// <summary>
/// Also acts as a message manager space named "MainMenu"; AllowMessageManagerMessages is true only
/// while the user has no pending cloud action.
/// </summary>
public class MainMenuScreen : UISingletonScreen<MainMenuScreen>, MessageScreens.IMessageManagerSpace
{
    [Header("-References-")]
    public UIGrid m_LeftGrid;
    public GameObject m_MainContent;
    public GameObject m_FacebookLogin;
    
    [Header("-Button References-")]
    public GameObject m_watchVideo;
    public GameObject m_watchVideoIconGems;
    public GameObject m_watchVideoIconMysteryBox;

    [Header("- Notifications-")]
    [SerializeField] private GameObject m_DoubleCoinTimerTile;
    /// <summary>
    /// The promo tiles' timer labels are looked up in Update from the tile's children the first
    /// time the tile is active, and are cached afterwards.
    /// </summary>
    UILabel m_DoubleCoinTimerLabel;
    [SerializeField] private GameObject m_OutfitTimerTile;
	UILabel m_OutfitTimerLabel;
    [SerializeField] private GameObject m_flashSale;
    [SerializeField] private GameObject m_DailyEvent;
    [SerializeField] private GameObject m_StarterPackTile;
    UILabel m_StarterPackTimerLabel;
    [SerializeField] private GameObject m_SeasonalPackTile;
    UILabel m_SeasonalPackTimerLabel;
    [SerializeField] StarterPackPromoPopup m_StarterPackPromoPopup;
    [SerializeField] SeasonalPackPromoPopup m_SeasonalPackPromoPopup;
    [SerializeField] CanAffordPopup m_CanAffordPopup;
    [SerializeField] CanAffordPopup m_ItemPromoPopup;
    [SerializeField] DailyRewardPopup m_DailyRewardPopup;
    [SerializeField] UpdateAvailablePopup m_UpdatePopup;
    [SerializeField] NewContent m_NewContentPopup;

    [Header("-Intro-")]
    public TextMesh m_ScoreTextMesh;
    public TextMesh m_ScoreTitleTextMesh;

    /// <summary>
    /// Set together with the watch video button's active state in UpdateAdvertAvailable.
    /// </summary>
    bool adAvailable;
    /// <summary>
    /// True while the flash sale tile is shown; Update uses it to choose between refreshing the
    /// timer and checking whether a sale should appear.
    /// </summary>
    bool showingFlashSale;
    UILabel flashSaleTimer;
    /// <summary>
    /// End of the active sale, converted from its epoch timestamp each time a hidden tile is
    /// considered for showing.
    /// </summary>
    DateTime _flashSaleEndTime;
    /// <summary>
    /// Set by OnCloudDataDownloaded while this screen is in the stack; Update clears it and then
    /// hides and reshows the menu, so the reset runs once per download.
    /// </summary>
    bool m_ResetMenu;
    /// <summary>
    /// Keeps the server change warning to at most one showing for this screen instance.
    /// </summary>
    bool m_NotifiedServerChange;

    /// <summary>
    /// Cutscene times, in seconds, that the GameIntro cutscene jumps to when starting a run and
    /// when restarting one.
    /// </summary>
    public float m_IntroStartTime = 2.5f, m_IntroReStartTime = 3.0f;

    /// <summary>
    /// True when the popups should be queued on the next ShowMenu; cleared there and set again by
    /// HideMenu, so popups are queued once per showing.
    /// </summary>
    bool m_ShouldResetMessageTrigger = true;
    /// <summary>
    /// Time of the last config refresh. It starts at the field's initialisation, so the first
    /// refresh comes once 15 minutes have passed since then.
    /// </summary>
    DateTime m_TimePassed = DateTime.Now;

    protected override string m_ScreenName { get { return "MainMenu"; } }

    public bool AllowMessageManagerMessages { get { return SingletonMonoBehaviour<User>.Instance.CloudActionRequired == eCloudActionRequired.NONE;  } }

    public string MessageManagerSpaceName { get { return "MainMenu"; } }
	
	public override void Start() 
	{
		// Cloud data handlers are subscribed once here; HideMenu does not remove them, unlike the
		// bulletin handler.
		base.Start();

        m_ScoreTitleTextMesh.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.HiScore.ToString());

        SingletonMonoBehaviour<User>.Instance.OnCloudDataDownloaded += OnCloudDataDownloaded;
        SingletonMonoBehaviour<User>.Instance.OnResetCloudData += OnResetCloudData;
	}

    /// <summary>
    /// Seconds until Update next rechecks advert availability; ShowMenu and each recheck set it to
    /// 60.
    /// </summary>
    float m_AdCheckTimer = 1.0f;

    /// <summary>
    /// The video button shows only when the menu offers ad sector is available and the mystery box
    /// manager allows its reward; the reward icon is refreshed either way.
    /// </summary>
    void UpdateAdvertAvailable()
    {
        bool adsAvailable = MenuAdAvailable() && SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.CanDisplayMysteryBoxReward();

        if (adsAvailable)
        {
            m_watchVideo.SetActive(true);
            adAvailable = true;
        }
        else if (!adsAvailable)
        {
            m_watchVideo.SetActive(false);
            adAvailable = false;
        }

        SetVideoReward();
    }

    public override void ShowMenu()
    {
        // The grid is flagged for repositioning after the video button may have changed, and is
        // repositioned again directly below, after the version check.
        UiInstance.ResetAnimators(gameObject);

		SetVideoReward();
        UpdateAdvertAvailable();
        m_LeftGrid.repositionNow = true;

        // A full advert check has just run, so the periodic recheck is pushed a minute out.
        m_AdCheckTimer = 60.0f;
		
        // When UI's version check passes and CheckNewUpdate reports a first-seen or higher app
        // version, the current version is stored; in the first-seen case CheckNewUpdate has
        // already stored it once.
        if (SingletonMonoBehaviour<UI>.Instance.CheckVersion())
        {
            if (CheckNewUpdate())
            {
                SingletonMonoBehaviour<User>.Instance.SetSetting("LastAppVersion", BuildConfig.GetData("AppVersion"));
            }
        }

        // Double check size of grid
        m_LeftGrid.Reposition();

        // Runs only on the first ShowMenu after a HideMenu (or the first ever), so showing the
        // menu again without hiding it does not queue the popups twice. The starter and seasonal
        // tiles take their initial visibility from their popups here.
        if (m_ShouldResetMessageTrigger)
        {
            m_ShouldResetMessageTrigger = false;
            SingletonMonoBehaviour<MessageScreens.MessageManager>.Instance.MarkSpaceAsVisited(ScreenName);
            m_DailyRewardPopup.CreateMessage(); 
            m_StarterPackPromoPopup.CreateMessage();
            m_SeasonalPackPromoPopup.CreateMessage();
            m_CanAffordPopup.CreateMessage();
            m_ItemPromoPopup.CreateMessage();
            m_UpdatePopup.CreateMessage();
            m_NewContentPopup.CreateMessage();
            NotificationsUpsellPopup.CreateMessage();
            MainMenuInterstitialMessage.CreateMessage();
            SingletonMonoBehaviour<MessageScreens.MessageManager>.Instance.CreateMessage("HuntStarted");
            SetStarterPackPromoVisible(m_StarterPackPromoPopup.ShouldShowNotification());
            SetSeasonalPackPromoVisible(m_SeasonalPackPromoPopup.ShouldShowNotification());
        }

        if (SingletonMonoBehaviour<HugoFacebookMgr>.Instance.IsLoggedIn())
        {
            SingletonMonoBehaviour<GameController>.Instance.CheckCollectLeaderboard();
        }

		// Gift badges are built now if gifts are already loaded, and again through
		// Instance_OnBulletinsLoaded if bulletins arrive later. Removing the handler before adding
		// it keeps a single subscription across repeated ShowMenu calls.
		if (SingletonMonoBehaviour<BulletinManager>.Instance.giftList.Count > 0)
		{
            CreateGiftBadges();
		}

        SingletonMonoBehaviour<BulletinManager>.Instance.OnBulletinsLoaded -= Instance_OnBulletinsLoaded;
        SingletonMonoBehaviour<BulletinManager>.Instance.OnBulletinsLoaded += Instance_OnBulletinsLoaded;
        
        bool result = false;
        // Main content shows only when the TutorialComplete setting exists and is true; a missing
        // setting counts as incomplete.
        m_MainContent.SetActive(SingletonMonoBehaviour<User>.Instance.GetSetting("TutorialComplete", out result) && result);
        
        SingletonMonoBehaviour<LetterPickupManager>.Instance.ResetPerRunValues();

        base.ShowMenu();

        ShowScore();
		
        // The frontend cutscene is started only when no cutscene is current, so one already
        // running is not replaced.
        if (String.IsNullOrEmpty(SingletonMonoBehaviour<CutsceneManager>.Instance.CurrentCutscene))
        {
            SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("Frontend", false, false);
        }

        // Example: if m_TimePassed is 10:00 and the menu is shown at 10:20, both configs refresh
        // and m_TimePassed becomes 10:20; a show at 10:10 skips the refresh.
        if (DateTime.Now.Subtract(m_TimePassed).TotalMinutes >= 15)
        {
            HTR2GlobalConfig.Instance.UpdateGlobalConfig();

            HTR2StaticConfig.Instance.UpdateStaticConfig();
            m_TimePassed = DateTime.Now;
        }
    }

    public void ShowSettingsScreen()
    {

        UISingletonScreen<SettingsScreen>.Instance.ShowMenu();
    }

    public void ShowFacebookLogin()
    {
        UISingletonScreen<FacebookUpsellPopup>.Instance.ShowMenu();
    }

    /// <summary>
    /// Overridden with an empty body, so this screen does nothing at this point.
    /// </summary>
    public override void ShowMenu_InvokeNextFrame()
    {
    }

    public override void HideMenu()
    {
        base.HideMenu();

        // Re-arms the one-time popup queue for the next ShowMenu and drops the bulletin handler so
        // gift badges are not rebuilt while the menu is hidden.
        m_ShouldResetMessageTrigger = true;
        SingletonMonoBehaviour<BulletinManager>.Instance.OnBulletinsLoaded -= Instance_OnBulletinsLoaded;
    }

    protected override void BackButton()
    {
        // The back button on this screen goes to the UI's exit application callback.
        UiInstance.ExitApplicationCallback();
    }
	
    public void Update()
    {
        // All polling below runs only while the screen is active.
        if (IsScreenActive)
        {
            // Auto update advertising availability
            m_AdCheckTimer -= Time.deltaTime;
			
            if (m_AdCheckTimer <= 0)
            {
                UpdateAdvertAvailable();
                m_AdCheckTimer = 60.0f;
            }

            // While the tile is shown, it hides once the manager has no active sale, otherwise its
            // timer label is refreshed each frame. While hidden, it appears only if a sale is
            // active, the popup is ready and the sale's end time is still ahead.
            if (showingFlashSale)
			{
                if (SingletonMonoBehaviour<FlashSaleMgr>.Instance.HasActiveSale() == false)
                {
                    //make sure its inactive
                    showingFlashSale = false;

                    if (m_flashSale.activeInHierarchy)
                    {
                        m_flashSale.SetActive(false);
                        m_LeftGrid.Reposition();
                    }
                }
                else if (flashSaleTimer != null)
				{
                    flashSaleTimer.text = UISingletonScreen<FlashSalePopup>.Instance.GetTimeRemainString();
				}
			}
            else
			{
                if (SingletonMonoBehaviour<FlashSaleMgr>.Instance.HasActiveSale() && UISingletonScreen<FlashSalePopup>.Instance.IsReadyToDisplay())
				{
                    _flashSaleEndTime = FuzzNetTime.EpochToDateTime(SingletonMonoBehaviour<FlashSaleMgr>.Instance.activeSale.EndTimestamp);

                    // Example: an end time 90 seconds after FuzzNetTime.UtcNow gives 90 > 0, so
                    // the tile shows; an end time already passed gives a negative value and the
                    // tile stays hidden.
                    if ((_flashSaleEndTime - FuzzNetTime.UtcNow).TotalSeconds > 0)
					{
                        showingFlashSale = true;
                        m_flashSale.SetActive(true);
                        m_LeftGrid.Reposition();
                        // The label is found by child name each time the tile is shown, and reused
                        // on later frames while showingFlashSale stays true.
                        flashSaleTimer = m_flashSale.transform.FindInChildren("Timer").GetComponent<UILabel>();
                    }
                    else
					{
                        showingFlashSale = false;

                        if (m_flashSale.activeInHierarchy)
						{
                            m_flashSale.SetActive(false);
                            m_LeftGrid.Reposition();
                        }
                    }
				}
                else
				{
                    showingFlashSale = false;

					if (m_flashSale.activeInHierarchy)
					{
						m_flashSale.SetActive(false);
						m_LeftGrid.Reposition();
					}
				}
			}

            // The Facebook login button shows only when main content is hidden and the user has no
            // Facebook account.
            m_FacebookLogin.SetActive(!m_MainContent.activeSelf && !SingletonMonoBehaviour<HugoFacebookMgr>.Instance.HasFacebookAccount());

            // Handle alerting the user when the server type has changed for play testers
            if ((UIScreen.TopScreen == ((UIScreen)this)) &&
                !m_NotifiedServerChange && SingletonMonoBehaviour<User>.Instance.ServerTypeHasChanged)
            {
                UISingletonScreen<Message>.Instance.DisplaySimpleMessage("Server Change",
                    string.Format("Developer: The save data on this device was cleared as it was created pointing to a different server.\n" +
                                   "You are now using server:{0}\n" +
                                   "(You will never see this if you only use app store builds)",
                                 SelnoRelterManager.Instance.ServerType));
                m_NotifiedServerChange = true;
            }

            // double coin promo popup
            if (m_DoubleCoinTimerTile.activeInHierarchy)
            {
                // On the first active frame the label is only fetched, and its text is updated
                // from the next frame on. The tile hides once the timer is invalid or the items
                // have been purchased.
                if (null == m_DoubleCoinTimerLabel)
                {
                    m_DoubleCoinTimerLabel = m_DoubleCoinTimerTile.GetComponentInChildren<UILabel>();
                }
                else if (DoubleCoinsPromoPopup.IsTimerValid() && DoubleCoinsPromoPopup.ItemsPurchased() == false)
                {
                    m_DoubleCoinTimerLabel.text = DoubleCoinsPromoPopup.GetTimeRemainingAsString();
                }
                else
                {
                    SetDoubleCoinPromoVisible(false);
                }
            }

            if (m_StarterPackTile.activeInHierarchy)
            {
                if (null == m_StarterPackTimerLabel)
                {
                    m_StarterPackTimerLabel = m_StarterPackTile.GetComponentInChildren<UILabel>();
                }

                // Unlike the double coin tile, the label is filled on the same frame it is
                // fetched. An empty time string hides the tile.
                m_StarterPackTimerLabel.text = m_StarterPackPromoPopup.GetTimeRemainingAsString();

                if (string.IsNullOrEmpty(m_StarterPackTimerLabel.text))
                {
                    SetStarterPackPromoVisible(false);
                }
            }

            if (m_SeasonalPackTile.activeInHierarchy)
            {
                if (null == m_SeasonalPackTimerLabel)
                {
                    m_SeasonalPackTimerLabel = m_SeasonalPackTile.GetComponentInChildren<UILabel>();
                }

                // Off hides the tile; On shows the promo name with maxLineCount 0; Timed shows a
                // one-line countdown while time remains and hides the tile if the countdown string
                // is empty. Timed with no time left changes nothing here.
                switch (m_SeasonalPackPromoPopup.GetPromoPopupType)
                {
                    case SeasonalPackPromoPopup.PromoPopupType.Off:
                       SetSeasonalPackPromoVisible(false);
                       break;
                    case SeasonalPackPromoPopup.PromoPopupType.On:
                       m_SeasonalPackTimerLabel.text = m_SeasonalPackPromoPopup.GetPromoName;
                       m_SeasonalPackTimerLabel.maxLineCount = 0;
                       break;
                    case SeasonalPackPromoPopup.PromoPopupType.Timed:
                       TimeSpan ts = m_SeasonalPackPromoPopup.GetTimeRemaining();

                       if (ts.TotalMilliseconds > 0)
                       {
                          m_SeasonalPackTimerLabel.maxLineCount = 1;
                          m_SeasonalPackTimerLabel.text = m_SeasonalPackPromoPopup.GetTimeRemainingAsString();
                    
                          if (string.IsNullOrEmpty(m_SeasonalPackTimerLabel.text))
                          {
                             SetSeasonalPackPromoVisible(false);
                          }
                       }
                       break;
                }
            }


            // Cloud actions are handled only while this is the topmost screen.
            if ((UIScreen.TopScreen == ((UIScreen)this)))
            {
                SingletonMonoBehaviour<User>.Instance.HandleCloudAction();
            }

            // HideMenu sets m_ShouldResetMessageTrigger, so the reshow queues the popups again.
            if (m_ResetMenu)
            {
                m_ResetMenu = false;
                HideMenu();
                ShowMenu();
            }
        }
    }
    
    /// <summary>
    /// Hides the menu, then starts the GameIntro cutscene from m_IntroStartTime.
    /// </summary>
    public void Callback_StartGame()
    {
        HideMenu();
        PlayEndlessStartCallback();
    }

	#region Gift Badges
	void Instance_OnBulletinsLoaded()
	{
		// Subscribed in ShowMenu and removed in HideMenu, so this runs only while the menu is
		// shown.
		if (SingletonMonoBehaviour<BulletinManager>.Instance.giftList.Count > 0)
		{
			CreateGiftBadges();
		}
	}

    /// <summary>
    /// Badge paths added for gift entries, kept so the next CreateGiftBadges can remove them before
    /// adding a fresh set.
    /// </summary>
    BadgeManager.BadgePath[] giftBoxBadges = null;

	/// <summary>
	/// Removes the previously added gift paths, then adds one per gift by chaining AddPath with the
	/// pairs (MainMenu, Leaderboards), (InnerSocialMenu, Gifts) and (Gifts, GiftEntry_i) and
	/// finalising each. Example: three gifts give GiftEntry_0, GiftEntry_1 and GiftEntry_2.
	/// </summary>
	public void CreateGiftBadges()
	{
		// clear existing gift entry badges list
		if (giftBoxBadges != null)
		{
			for (int clear = 0; clear < giftBoxBadges.Length; clear++)
			{
				SingletonMonoBehaviour<BadgeManager>.Instance.RemoveBadgePath(giftBoxBadges[clear]);
			}
		}

		giftBoxBadges = new BadgeManager.BadgePath[SingletonMonoBehaviour<BulletinManager>.Instance.giftList.Count];

		for (int i = 0; i < SingletonMonoBehaviour<BulletinManager>.Instance.giftList.Count; i++)
		{
            giftBoxBadges[i] = SingletonMonoBehaviour<BadgeManager>.Instance.AddPath("MainMenu", "Leaderboards", BadgeManager.EBadgeType.BasicBadge)
				.AddPath("InnerSocialMenu", "Gifts")
				.AddPath("Gifts", string.Format("GiftEntry_{0}", i));
            giftBoxBadges[i].FinalizePath();
		}

		// The main menu panel's badges are refreshed once, after all paths are added.
		SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(GetPanel("MainMenu"));
	}

	#endregion Gift Badges

	#region Character Gift Badges

	/// <summary>
	/// Pairs a store front name with the function that adds a badge for a gift item in it and the
	/// button name passed to that function.
	/// </summary>
	public class FreeGiftBadge
	{
		public string StoreFront;
		public Action<StoreItem, string> AddBadgeFn;
		public string ButtonName;
	}
	/// <summary>
	/// Only the Accessory store front is listed, with AddAccessoryBadge as its handler.
	/// </summary>
	private FreeGiftBadge[] StoreNames = new FreeGiftBadge[1]
	{
		new FreeGiftBadge(){StoreFront = "Accessory", AddBadgeFn = AddAccessoryBadge, ButtonName = "Collect"}
	};

	/// <summary>
	/// Static, so CheckForCharacterGifts scans only once while this field stays true, shared by
	/// every instance of the screen.
	/// </summary>
	private static bool _createdBadges = false;

	/// <summary>
	/// Shared by the video button check and ShowVideoAd.
	/// </summary>
	private static bool MenuAdAvailable()
	{
		return SingletonMonoBehaviour<MiderelAdverts>.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.MENU_OFFERS);
	}

	/// <summary>
	/// Walks every item of each listed store front and calls the front's badge function for each
	/// reward tagged Gift whose item the user has not purchased; an item with two such rewards
	/// triggers two calls.
	/// </summary>
	private void CheckForCharacterGifts()
	{
		if (_createdBadges)
		{
			return;
		}

		for (int i = 0; i < StoreNames.Length; i++)
		{
			var front = StoreManager.Instance.GetStoreFront(StoreNames[i].StoreFront);

			for (int j = 0; j < front.Items.Length; j++)
			{
				var item = front.Items[j];
				for (int k = 0; k < item.Rewards.Length; k++)
				{
					var tagRewardPackage = item.Rewards[k] as ObjectTagRewardPackage;
					if (tagRewardPackage != null)
					{
						// This is a tagreward package, so it's something that has been purchased for real money.

						if ((tagRewardPackage.Tag == "Gift") && (!SingletonMonoBehaviour<User>.Instance.CheckPurchase(((ClientStoreItem)item).ItemId)))
						{
							StoreNames[i].AddBadgeFn(item, StoreNames[i].ButtonName);
						}
					}

				}
			}
		}
		SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(GetPanel("MainMenu"));
		_createdBadges = true;
	}

	/// <summary>
	/// Takes the item name's text before the first underscore and, if it contains "Character", cuts
	/// its last nine characters. Example: "PirateCharacter_Hat" gives "Pirate"; a prefix without
	/// "Character" returns early. It then looks up the character store item named from the name's
	/// index in CharacterNames with two digits, so index 3 gives "Character03".
	/// </summary>
	public static void AddAccessoryBadge(StoreItem item, string buttonName = "Collect")
	{
		var character = UISingletonScreen<Character>.Instance;

        int numIndex = ((ClientStoreItem)item).Name.IndexOf('_');
        string charname = ((ClientStoreItem)item).Name.Substring(0, numIndex);

		if (!charname.Contains("Character"))
		{
			charname = null;
		}
		else
		{
			charname = charname.Substring(0, charname.Length - "Character".Length);
		}

		if (charname == null)
		{
			return;
		}

		var tempName = new string(charname.ToCharArray());
        var charItem = StoreManager.Instance.GetStoreItem(String.Format("Character{0:00}", Array.IndexOf(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames, charname)), StoreManager.Instance.GetStoreFront("Character"));
	}

	#endregion
    
    /// <summary>
    /// Returns true when no LastAppVersion setting exists, storing the current version first, or
    /// when the current AppVersion compares above the stored one. An equal or lower current version
    /// returns false and leaves the setting unchanged.
    /// </summary>
    private bool CheckNewUpdate()
    {
        string lastCachedVersionNumber = null;
        
        if (!SingletonMonoBehaviour<User>.Instance.GetSetting("LastAppVersion", out lastCachedVersionNumber))
        {
            SingletonMonoBehaviour<User>.Instance.SetSetting("LastAppVersion", BuildConfig.GetData("AppVersion"));
            return true;
        }
        else
        {
            VersionNumber cachedVersionNumber    = new VersionNumber(lastCachedVersionNumber);
            VersionNumber currentVersionNumber   = new VersionNumber(BuildConfig.GetData("AppVersion"));

            Debug.Log("CheckNewUpdate: Comparing version numbers (cached = " + cachedVersionNumber + ") (current = " + currentVersionNumber + ")");

            if (currentVersionNumber > cachedVersionNumber)
            {
                return true;
            }
            else if (currentVersionNumber < cachedVersionNumber) // this should never happen... but just in case
            {
                return false; // currently don't want to update version number
            }
            else // they are equal... so rev codes are equal
            {
                return false; // update not needed
            }
        }
    }
    
    /// <summary>
    /// Dev only method used to force a Rate Me popup.
    /// </summary>
    private void DebugOpenRateMe()
    {
        UISingletonScreen<RateMeScreen>.Instance.ShowMenu();
    }

    /// <summary>
    /// Requests the advert only when the menu offers sector is available; otherwise the call does
    /// nothing.
    /// </summary>
    public void ShowVideoAd()
    {
        if (MenuAdAvailable())
            SingletonMonoBehaviour<MiderelAdverts>.Instance.DisplayAdvert(MiderelAdverts.AdSector.MENU_OFFERS, AdDisplayCallback);
    }

    /// <summary>
    /// Any result other than Ready shows a localised no-ad message; Ready grants the daily video
    /// reward and logs the LastGemVideoCount setting. In both cases the button is rechecked
    /// afterwards.
    /// </summary>
    private void AdDisplayCallback(AdvertDisplayResult lResult)
    {        
        if (lResult != AdvertDisplayResult.Ready)
        {
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Error_Title"), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("NoAd"), null);
        }
        else
        {          
            SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.RewardDailyVideoAd();

            int numAdsWatched = 0;
            SingletonMonoBehaviour<User>.Instance.GetSetting("LastGemVideoCount", out numAdsWatched);

            MetricsManager.LogGoogleEvent("DailyVideoAd", "Count", numAdsWatched);
        }
        UpdateAdvertAvailable();
    }

    /// <summary>
    /// FreeRewardType true shows the gem icon and false shows the mystery box icon; exactly one of
    /// the two is active afterwards.
    /// </summary>
    public void SetVideoReward()
    {
        if (SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.FreeRewardType())
        {
            m_watchVideoIconGems.SetActive(true);
            m_watchVideoIconMysteryBox.SetActive(false);
        }
        else
        {
			m_watchVideoIconGems.SetActive(false);
            m_watchVideoIconMysteryBox.SetActive(true);
		}
    }

	/// <summary>
	/// Toggles the tile and flags the grid only when the state changes. It compares
	/// activeInHierarchy, while the pack tile setters compare activeSelf and leave the grid alone.
	/// </summary>
	public void SetDoubleCoinPromoVisible(bool lEnabled)
	{        
        if (m_DoubleCoinTimerTile.activeInHierarchy != lEnabled)
        {
            m_DoubleCoinTimerTile.SetActive(lEnabled);
            m_LeftGrid.repositionNow = true;
        }
	}

    public void SetStarterPackPromoVisible(bool lEnabled)
    {
        if (m_StarterPackTile.activeSelf != lEnabled)
        {
            m_StarterPackTile.SetActive(lEnabled);
        }
    }

    public void SetSeasonalPackPromoVisible(bool lEnabled)
    {
        if (m_SeasonalPackTile.activeSelf != lEnabled)
        {
            m_SeasonalPackTile.SetActive(lEnabled);
        }
    }

    /// <summary>
    /// Same change-only pattern as SetDoubleCoinPromoVisible.
    /// </summary>
    public void SetOutfitPromoVisible(bool lEnabled)
	{
        if (m_OutfitTimerTile.activeInHierarchy != lEnabled)
		{
            m_OutfitTimerTile.SetActive(lEnabled);
            m_LeftGrid.repositionNow = true;
        }
	}

    public void OpenShopMain()
    {
        ShopMain.OpenOptions options = new ShopMain.OpenOptions();
        options.isPopup = false;
        ShopMain.Instance.ShowMenuWithOptions(options, null);
    }

    public void OpenDoublerPromoWindow()
    {
        UISingletonScreen<DoubleCoinsPromoPopup>.Instance.ShowMenu();
    }

	public void OpenFlashSale()
    {
        UISingletonScreen<FlashSalePopup>.Instance.ShowMenu();
	}

    public void OpenStarterPack()
    {
        m_StarterPackPromoPopup.ShowMenu();
    }

    public void OpenSeasonalPack()
    {
        m_SeasonalPackPromoPopup.ShowMenu();
    }

	public void OpenAwards()
    {
        DisplayPanel("Awards", true);
	}

	/// <summary>
	/// After the purchase tutorial sets up its UI, its blackout is hidden and the clone is rewired:
	/// NextStep is added to the event trigger's double click list and the button's click handlers
	/// are cleared.
	/// </summary>
	public void HideBlackout()
	{
		UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
        UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(false);
        UIEventTrigger trigger = UISingletonScreen<PurchaseTutorial>.Instance.clone.GetComponentInChildren<UIEventTrigger>();
        UIButton button = UISingletonScreen<PurchaseTutorial>.Instance.clone.GetComponentInChildren<UIButton>();
        trigger.onDoubleClick.Add(new EventDelegate(UISingletonScreen<PurchaseTutorial>.Instance, "NextStep"));
        button.onClick.Clear();
	}
    
    /// <summary>
    /// Restores normal time scale and puts Hugo in the Anticipation control state before advancing
    /// the purchase tutorial.
    /// </summary>
    public void ResetTime()
    {
        Time.timeScale = 1;
        SingletonMonoBehaviour<HugoController>.Instance.ControlState = HugoController.ControlStates.Anticipation;
        UISingletonScreen<PurchaseTutorial>.Instance.NextStep();
    }

    /// <summary>
    /// Time scale is reset before playing so the intro runs at normal speed; the cutscene then
    /// jumps to m_IntroStartTime, 2.5 seconds by default.
    /// </summary>
    public void PlayEndlessStartCallback()
    {
        Time.timeScale = 1.0f;
        SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("GameIntro", false, false);
        SingletonMonoBehaviour<CutsceneManager>.Instance.SetCutsceneTime(m_IntroStartTime);
    }

    /// <summary>
    /// Same as PlayEndlessStartCallback, but reshows the best score first and jumps to
    /// m_IntroReStartTime, 3.0 seconds by default.
    /// </summary>
    public void RestartEndlessStartCallback()
	{
        Time.timeScale = 1.0f;
        ShowScore();
        SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("GameIntro", false, false);
        SingletonMonoBehaviour<CutsceneManager>.Instance.SetCutsceneTime(m_IntroReStartTime);
	}
    
	/// <summary>
	/// Pauses the intro cutscene while PlayEndless prepares the run; PlayEndless resumes it when
	/// done.
	/// </summary>
	public void IntroLoad_Callback()
	{
		SingletonMonoBehaviour<CutsceneManager>.Instance.PauseCutscene();
        StartCoroutine(PlayEndless());
	}

	/// <summary>
	/// Steps the track initialisation enumerator by hand, passing on each value it yields so this
	/// coroutine waits as it does, before resetting the game, player and run stats and starting the
	/// game intro.
	/// </summary>
	IEnumerator PlayEndless()
	{
		var finishTrackIEnumerator = SingletonMonoBehaviour<GameController>.Instance.FinishInitialisingTrack(null);

		while (finishTrackIEnumerator.MoveNext())
		{
			yield return finishTrackIEnumerator.Current;
		}

		// Yields so the resets below run on a later frame.
		yield return new WaitForSeconds(0.0f);

        UiInstance.ResetGame();
        SingletonMonoBehaviour<HugoController>.Instance.NewGame();
        SingletonMonoBehaviour<ChallengeManager>.Instance.ResetSingleRunStats();
        SingletonMonoBehaviour<GameController>.Instance.GameIntro();
        if (SingletonMonoBehaviour<GameController>.Instance.tutorialComplete)
        {
        	SingletonMonoBehaviour<MissionManager>.Instance.ToastCurrentProgress();
		}

        SingletonMonoBehaviour<MessageScreens.MessageManager>.Instance.OnNewRunStarted();

		// Spreads the work over three yields: on the second pass unused assets are unloaded,
		// pickups prepared and the dynamic font prepared, and one more yield follows before the
		// cutscene resumes.
		for (int i = 0; i < 3; ++i)
		{
			if (i == 1)
			{
				Resources.UnloadUnusedAssets();
                SingletonMonoBehaviour<PickupManager>.Instance.PreparePickups();

				UiInstance.PrepareDynamicFont();
			}

			yield return new WaitForSeconds(0.0f);
		}

		SingletonMonoBehaviour<CutsceneManager>.Instance.ResumeCutscene();
	}

	/// <summary>
	/// Shows the best score and activates the text mesh's parent; IntroCleanup_Invoke hides it
	/// again.
	/// </summary>
	void ShowScore()
	{
		m_ScoreTextMesh.text = SingletonMonoBehaviour<User>.Instance.BestScore.ToString();
		m_ScoreTextMesh.transform.parent.gameObject.SetActive(true);
	}

	/// <summary>
	/// Starts the endless run when the intro cutscene ends and schedules IntroCleanup_Invoke by
	/// name 1.5 seconds later to stop the cutscene and hide the score.
	/// </summary>
	public void IntroCutsceneEndCallback()
	{
		Invoke("IntroCleanup_Invoke", 1.5f);
        SingletonMonoBehaviour<GameController>.Instance.StartEndless();
        SingletonMonoBehaviour<ChallengeManager>.Instance.m_CanShowRewards = true;
        SingletonMonoBehaviour<EffectsManager>.Instance.PlayCurrentEffectMusic();
        SingletonMonoBehaviour<EffectsManager>.Instance.PlayCurretZoneParticles();
	}

	public void IntroCleanup_Invoke()
	{
        SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		m_ScoreTextMesh.transform.parent.gameObject.SetActive(false);
	}

	public void ChangeOutfitCallback()
	{
        UISingletonScreen<Character>.Instance.ShowOutfitScreen();
	}

    public void ChangeTrolleyCallback()
    {
        UISingletonScreen<Character>.Instance.ShowTrolleyScreen();
    }

	public void BoostsCallback()
	{
        UISingletonScreen<Character>.Instance.ShowBoostScreen();
	}

	public void StoreCallback()
	{
        ShopMain.Instance.ShowMenu();
	}

    public void GoalsCallback()
    {
        UISingletonScreen<GoalsMenu>.Instance.ShowMenu();
    }
    

    /// <summary>
    /// This is only called from the Inspector and is used to force the IAP initialisation (for testing purposes).
    /// </summary>
    public void IAPTestCallback()
	{
        UISingletonScreen<DoubleGemsPopup>.Instance.ShowMenu();
	}

    public void OpenFriendsLeaderboardCallback()
    {
        UISingletonScreen<FriendsLeaderboard>.Instance.ShowMenu();
    }

    /// <summary>
    /// Flags a reset only when this screen is in the UI stack; Update performs it on its next
    /// active frame.
    /// </summary>
    private void OnCloudDataDownloaded()
    {
        if (UIScreen.IsScreenInStack(this))
        {
            m_ResetMenu = true;
        }
    }

	public void OnResetCloudData ()
	{
	}
}

/*
 * Player-settings singleton built on UserBase. On Awake it attaches logging and prefs storage. It
 * migrates local settings according to the version they were saved with, seeds boost counts on a
 * fresh install, and lists which keys and value types are pushed to the cloud. It also keeps a
 * lazily parsed cache of owned item ids from the OwnedItems JSON setting, which is dropped
 * whenever cloud data arrives. Cloud sync events such as conflicts, downloads, required upgrades
 * and client updates are routed to UI screens or public events.
 */
using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.CloudDocument.CloudDocumentManager;
using EvneDor.Store.Core;
using JetBrains.Annotations;
using MiniJSON;
using UnityEngine;

public class User : UserBase<User>
{
	#region Public Events

	[Obsolete("OnCloudDataDownloaded should be all that is needed")]
	public event Action OnResetCloudData;

	/// <summary>
	/// Raised from Cloud_OnDataDownloaded after the purchase cache is cleared, so handlers that
	/// check purchases see the downloaded items.
	/// </summary>
	public event Action OnCloudDataDownloaded;

	/// <summary>
	/// Receives the saved version, the document content and a callback that stores the upgraded
	/// content; with no subscriber, nothing here calls that callback.
	/// </summary>
	public event CloudDocumentManager.SynchronisationDataRequiresUpgradeDelegate OnDataRequiresUpgrade;

	#endregion

	#region Public Properties

	/// <summary>
	/// Null until GetPurchases first runs, through CheckPurchase or Purchase, and null again after
	/// each cloud download.
	/// </summary>
	public List<int> PurchaseList
	{
		get { return m_PurchaseList; }
	}

	#endregion

	#region Overrides

	/// <summary>
	/// OnLoadedNewLocalDataStructureVersion compares the previously stored version against this
	/// value to choose its migration steps.
	/// </summary>
	protected override int LocalDataStructureVersion { get { return 5; } }
	public override int CloudDataStructureVersion { get { return 0; } }
	public override float CloudSyncPeriod { get { return 60.0f; } }

	#endregion

	#region Overrides

	public override void Awake()
	{
		base.Awake();
		Initialise(CreateLogHandler(), new ObscuredPrefsAdaptor(Application.isEditor));
	}

	ILogHandler CreateLogHandler()
	{
		return new MoonbugLogHandler();
	}

	/// <summary>
	/// Any older version drops the cached generic configuration. Versions up to 3 also carry a
	/// Facebook login over into the reward flag and push every listed cloud pref, while version 4
	/// only pushes the list. Example: previous 2 deletes the key, sets Facebook.RewardReceived if
	/// FacebookLoggedIn exists, then forces the list to the cloud.
	/// </summary>
	protected override void OnLoadedNewLocalDataStructureVersion(int lPreviousVersion)
	{
		if(lPreviousVersion < LocalDataStructureVersion)
		{
			DeleteKey("CachedGenericConfiguration");
		}

		if(lPreviousVersion <= 3) //<= is broken because of updates in 2016, being 2 and 3
		{
			//Do retroactive checking on FacebookLoggedIn and if it was ever set, set Facebook.RewardReceived
			bool loggedInOnce;
			// Only the setting's presence counts: the out value is ignored, so a stored false
			// still grants the reward flag.
			if(GetSetting("FacebookLoggedIn", out loggedInOnce))
			{
				SetSetting("Facebook.RewardReceived", true);
			}
			Debug.Log("[User] Previous account version was <=3 so forcing all settings to the cloud.");
			ForceSettingCloud(m_CloudPrefList);
		}
		else if(lPreviousVersion < LocalDataStructureVersion)
		{
			ForceSettingCloud(m_CloudPrefList);
		}
	}

	/// <summary>
	/// Seeds each boost count at 3 through the cloud setter, but only when no value is stored
	/// locally.
	/// </summary>
	protected override void OnLoadedFreshInstall()
	{
		int value;

		if(!GetSetting("Boost_BoostStart", out value))
		{
			SetSettingCloud("Boost_BoostStart", 3);
		}

		if(!GetSetting("Boost_BoostScore", out value))
		{
			SetSettingCloud("Boost_BoostScore", 3);
		}
	}

	#endregion

	#region Achievements

	/// <summary>
	/// Keys and value types that ForceSettingCloud pushes during migration; a setting missing from
	/// this list isn't forced to the cloud by that path.
	/// </summary>
	private List<CloudPref> m_CloudPrefList = new List<CloudPref>()
	{
		new CloudPref()
		{
			m_Key = "A_BlindAmbition",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "A_CrocoBully",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "A_ExplorerExtraordinaire",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "A_HugolinaRun",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "A_HugoRun",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "A_RapidAndRaging",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "A_StarSalesman",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "A_TrainChickenMaster",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "A_WitchWrangler",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "BestScore",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "Boost_BoostScore",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "Boost_BoostStart",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "Boss_Count",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "Currency_Coins",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "Currency_Gems",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "DailyReward.Day",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "DailyReward.DayOfYear",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "DailyWord.Current.DayOfYear",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "DailyWord.Current.Progress",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "DailyWord.DailyChallengeIndex",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "DailyWord.FallbackWordId",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "LastBossDay",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "MissionLevel",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "MissionManager_CurrentScore",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "MissionManager_CompleteCount",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "MissionSpeedLevel",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "Outfit_Character",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "ScoreProgress.Level",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "ScoreProgress.Score",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "Token_hugocharacter_dynamo_outfit",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "Token_hugocharacter_knight_outfit",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "Token_hugolinacharacter_zapper_outfit",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "LastFacebookDay",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "NumberOfRuns",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "Upgrade_DoubleJump",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "Upgrade_Invincibility",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "Upgrade_Magnet",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "Upgrade_Trollcopter",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "WeeklyHunt.WeeksCompleteEver",
			m_DataType = typeof(int)
		},
		new CloudPref()
		{
			m_Key = "OwnedItems",
			m_DataType = typeof(string)
		},
		new CloudPref()
		{
			m_Key = "DailyWord.Current.Word",
			m_DataType = typeof(string)
		},
		new CloudPref()
		{
			m_Key = "Outfit_Trolley",
			m_DataType = typeof(string)
		},
		new CloudPref()
		{
			m_Key = "Outfit_Outfit",
			m_DataType = typeof(string)
		},
		new CloudPref()
		{
			m_Key = "MissionManager_Outstanding",
			m_DataType = typeof(string)
		},
		new CloudPref()
		{
			m_Key = "MissionGroup_0",
			m_DataType = typeof(string)
		},
		new CloudPref()
		{
			m_Key = "MissionGroup_1",
			m_DataType = typeof(string)
		},
		new CloudPref()
		{
			m_Key = "MissionGroup_2",
			m_DataType = typeof(string)
		},
		new CloudPref()
		{
			m_Key = "WeeklyHunt.ActiveHunt.v2",
			m_DataType = typeof(string)
		},
		new CloudPref()
		{
			m_Key = "BossUnlocked",
			m_DataType = typeof(bool)
		},
		new CloudPref()
		{
			m_Key = "DailyRewardCollected",
			m_DataType = typeof(bool)
		},
		new CloudPref()
		{
			m_Key = "DailyWord.LastComplete",
			m_DataType = typeof(bool)
		},
		new CloudPref()
		{
			m_Key = "FacebookLoggedIn",
			m_DataType = typeof(bool)
		},
		new CloudPref()
		{
			m_Key = "TutorialBoss",
			m_DataType = typeof(bool)
		},
		new CloudPref()
		{
			m_Key = "TutorialComplete",
			m_DataType = typeof(bool)
		},
		new CloudPref()
		{
			m_Key = "TutorialToken",
			m_DataType = typeof(bool)
		},
		new CloudPref()
		{
			m_Key = "LoggedFacebookConnect",
			m_DataType = typeof(bool)
		},
		new CloudPref()
		{
			m_Key = "Facebook.RewardReceived",
			m_DataType = typeof(bool)
		},
		new CloudPref()
		{
			m_Key = "DailyWord.Current.ExpiryDateUTC",
			m_DataType = typeof(long)
		},
		new CloudPref()
		{
			m_Key = "DailyWord.LastCompleteTime",
			m_DataType = typeof(long)
		},
		new CloudPref()
		{
			m_Key = "FirstPlayedDate",
			m_DataType = typeof(long)
		}
	};

	#endregion

	#region Fields

	/// <summary>
	/// Null means not loaded yet; GetPurchases fills it on demand.
	/// </summary>
	[CanBeNull]
	private List<int> m_PurchaseList;
	/// <summary>
	/// The Facebook account switch in progress; its completion delegate clears it before the
	/// caller's callback runs.
	/// </summary>
	[CanBeNull]
	private SwitchFacebookAccountOperation m_CurrentResetOperation;

	#endregion

	#region Properties

	/// <summary>
	/// Goes through the singleton instance and reads the stored setting on every get.
	/// </summary>
	public int BestScore
	{
		get
		{
			int score = 0;
			User.Instance.GetSetting("BestScore", out score);
			return score;
		}
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// Loads purchases, then searches for lId. List.Find returns 0, the int default, when nothing
	/// matches, so any non-zero result counts as found.
	/// </summary>
	public bool CheckPurchase(int lId)
	{
		GetPurchases();

		if(m_PurchaseList.Count > 0 && m_PurchaseList.Find(delegate(int item)
		{
			return item == lId;
		}) != 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Resolves the name through the store and matches owned ids against the item's ItemId, read
	/// after a cast to ClientStoreItem; a name the store doesn't know gives false.
	/// </summary>
	public bool CheckPurchase(string lName)
	{
		GetPurchases();

		StoreItem item = StoreManager.Instance.GetStoreItem(lName);

		if(item != null && m_PurchaseList.Count > 0 && m_PurchaseList.Find(delegate(int item2)
		{
			return item2 == ((ClientStoreItem)item).ItemId;
		}) != 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Adds lId only when not yet owned, then saves the whole list as JSON under an Items key in
	/// the OwnedItems cloud setting. Example: owned [5], Purchase(7) stores {"Items":[5,7]}.
	/// </summary>
	public bool Purchase(int lId)
	{
		GetPurchases();

		if(!CheckPurchase(lId))
		{
			Dictionary<string, object> itemList = new Dictionary<string, object>();

			m_PurchaseList.Add(lId);

			itemList.Add("Items", m_PurchaseList);
			SetSettingCloud("OwnedItems", Json.Serialize(itemList));
		}

		return false;
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Parses OwnedItems once for each cache lifetime. Each deserialized entry is a boxed number,
	/// so it is turned into text and parsed back to int.
	/// </summary>
	private void GetPurchases()
	{
		if(m_PurchaseList == null)
		{
			string json = string.Empty;
			// Assigned before reading, so the list is empty rather than null when the setting is
			// missing or empty.
			m_PurchaseList = new List<int>();
			if(GetSetting("OwnedItems", out json))
			{
				if(!string.IsNullOrEmpty(json))
				{
					Dictionary<string, object> itemList = (Dictionary<string, object>)Json.Deserialize(json);

					var items = (List<object>)itemList["Items"];

					m_PurchaseList = new List<int>();

					for(int i = 0; i < items.Count; i++)
					{
						m_PurchaseList.Add(int.Parse(items[i].ToString()));
					}
				}
			}
		}
	}

	/// <summary>
	/// Saving is off only while a pause menu exists but is inactive and the game state is Endless,
	/// Boss or CloudSyncing. Every other case, including a missing pause menu or game controller,
	/// allows saving.
	/// </summary>
	protected override bool IsSavingEnabled()
	{
		if(UISingletonScreen<PauseMenu>.Instance != null && !UISingletonScreen<PauseMenu>.Instance.IsScreenActive)
		{
			if(SingletonMonoBehaviour<GameController>.Instance != null)
			{
				switch(SingletonMonoBehaviour<GameController>.Instance.state)
				{
					case GameController.State.Endless:
					case GameController.State.Boss:
						return false;
					case GameController.State.CloudSyncing:
						return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// If the update-required screen hasn't shown recently, acknowledgement waits until that screen
	/// is dismissed; otherwise the base is notified at once.
	/// </summary>
	protected override void Cloud_OnClientUpgradeRequired()
	{
		if(UISingletonScreen<CloudClientUpdateRequiredScreen>.Instance.HasShownRecently() == false)
		{
			UISingletonScreen<CloudClientUpdateRequiredScreen>.Instance.OnScreenDismissed += Cloud_OnClientUpgradeAcknowledged;
		}
		else
		{
			Cloud_OnClientUpgradeAcknowledged();
			MoonBug.Log("[User] Cloud_OnClientUpgradeRequired skipped showing message, as have shown one recently.", false);
		}
	}

	void Cloud_OnClientUpgradeAcknowledged()
	{
		// Unsubscribes first so a later dismissal of the same screen doesn't notify the base a
		// second time.
		UISingletonScreen<CloudClientUpdateRequiredScreen>.Instance.OnScreenDismissed -= Cloud_OnClientUpgradeAcknowledged;
		base.Cloud_OnRequireUpdateNotified();
	}

	public UIScreen GetCloudNotifyDownloadedDataScreen()
	{
		return UISingletonScreen<CloudSyncRequiredScreen>.Instance;
	}

	public UIScreen GetCloudNotifyClientUpdateRequiredScreen()
	{
		return UISingletonScreen<CloudClientUpdateRequiredScreen>.Instance;
	}

	/// <summary>
	/// When the local document lacks a TutorialComplete key, the remote document is accepted
	/// without asking. Otherwise both documents and the accept callback go to the conflict screen.
	/// If either document or its content is null, errors are logged and acceptState isn't called
	/// from here.
	/// </summary>
	protected override void Cloud_OnConflictOccurred(EvneDor.CloudDocument.Core.CloudDocument local, EvneDor.CloudDocument.Core.CloudDocument remote, Action<EvneDor.CloudDocument.Core.CloudDocument> acceptState)
	{
		if(!local.Content.ContainsKey("TutorialComplete"))
		{
			Debug.Log("[User] Automatically accepting cloud data as there is no data on the cloud");
			acceptState.Invoke(remote);
		}
		else
		{
			Log("[User] Showing conflict screen");
			if(local != null && local.Content != null && remote != null && remote.Content != null)
			{
				UISingletonScreen<CloudConflictScreen>.Instance.Initialise(local, remote, acceptState);
			}
			else
			{
				if(local == null || local.Content == null)
				{
					Debug.LogError("[User] Local Cloud Document is Null");
				}
				if(remote == null || remote.Content == null)
				{
					Debug.LogError("[User] Remote Cloud Document is Null");
				}
			}
		}
	}

	public UIScreen GetCloudConflictResolutionScreen()
	{
		return UISingletonScreen<CloudConflictScreen>.Instance;
	}

	protected override void Cloud_OnDataDownloaded()
	{
		Log("[User] Cloud_OnDataDownloaded");
		// Drops cached purchases so the next check re-reads OwnedItems from the downloaded
		// settings.
		m_PurchaseList = null;

		if(OnCloudDataDownloaded != null)
		{
			OnCloudDataDownloaded();
		}
	}

	protected override void Cloud_OnDataRequiresUpgrade(int savedVersion, Dictionary<string, object> content, Action<Dictionary<string, object>> storeUpgradedDocument)
	{
		if(OnDataRequiresUpgrade != null)
		{
			OnDataRequiresUpgrade(savedVersion, content, storeUpgradedDocument);
		}
	}

	protected override void Cloud_OnSynchronisationError(FuzzNetError error)
	{

	}

	/// <summary>
	/// Downloaded settings are processed first. The switch then reads CloudActionRequired again, so
	/// the state after processing decides which screen, if any, is shown.
	/// </summary>
	public void HandleCloudAction()
	{
		if(User.Instance.CloudActionRequired == eCloudActionRequired.kSettingsDownloaded)
		{
			User.Instance.ProcessDownloadedData();
		}

		switch(User.Instance.CloudActionRequired)
		{
			case eCloudActionRequired.kSettingsUploadFailedNeedClientUpdate:
				User.Instance.GetCloudConflictResolutionScreen().ShowMenu();
				break;
			case eCloudActionRequired.kSettingsDownloadedRequireNotify:
				User.Instance.GetCloudNotifyDownloadedDataScreen().ShowMenu();
				break;
			case eCloudActionRequired.kSettingsRequireClientUpdate:
				User.Instance.GetCloudNotifyClientUpdateRequiredScreen().ShowMenu();
				break;
		}
	}

	#endregion

	#region Switch Accounts

	/// <summary>
	/// Starts a switch operation that is given this class's upgrade and sync-error handlers. The
	/// wrapped completion clears m_CurrentResetOperation before passing the error to lOnComplete. A
	/// second call replaces the stored reference.
	/// </summary>
	public void BeginSwitchFacebookAccount(FacebookLoginManager lFacebookLoginMgr, Action lContinueWithFacebookLoginAction, Action<FuzzNetError> lOnComplete)
	{
		Log("[User] BeginSwitchFacebookAccount");
		m_CurrentResetOperation = new SwitchFacebookAccountOperation(lFacebookLoginMgr, lContinueWithFacebookLoginAction, Cloud_OnDataRequiresUpgrade, Cloud_OnSynchronisationError, delegate(FuzzNetError lError)
		{
			m_CurrentResetOperation = null;
			lOnComplete(lError);
		});
		m_CurrentResetOperation.Start();
	}

	#endregion
}

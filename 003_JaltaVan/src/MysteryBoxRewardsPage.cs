using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class MysteryBoxRewardsPage : UISingletonScreen<MysteryBoxRewardsPage>
{
	[Header("- Mystery Box Requests -")]
	public MysteryBox.MysteryBoxRequest m_MysteryBoxRequest_Facebook;
	public MysteryBox.MysteryBoxRequest m_MysteryBoxRequest_VideoAd;
	public MysteryBox.MysteryBoxRequest m_MysteryBoxRequest_Quest;
	public MysteryBox.MysteryBoxRequest m_MysteryBoxRequest_Boss;

	public AnimationCurve mysteryBoxScaleAnimation;
	public float kMysteryBoxAnimDuration = 1.0f;
	[SerializeField] GameObject m_Contents = null;
	[SerializeField] GameObject m_CollectButton = null;
	[SerializeField] GameObject m_ContinueButton = null;
	[SerializeField] GameObject m_DoubleButton = null;
	[SerializeField] UILabel m_RewardLabel = null;
	[SerializeField] UILabel m_TapLabel = null;
	[SerializeField] AudioPoolClip m_DefaultOpenAudio = null;

	private List<PrizeJob> m_MysteryBoxQueue = new List<PrizeJob>();
	private MysteryBox.PrizeInstance CurrentPrize
	{
		get
		{
			if (m_MysteryBoxQueue.Count > 0)
			{
				return m_MysteryBoxQueue[0].Prize;
			}
			return null;
		}
	}
	private PrizeJob CurrentPrizeJob
	{
		get
		{
			if (m_MysteryBoxQueue.Count > 0)
			{
				return m_MysteryBoxQueue[0];
			}
			return null;
		}
	}
	public int MysteryBoxQueueSize
	{
		get
		{
			return m_MysteryBoxQueue.Count;
		}
	}

	List<string> m_CharacterUnlock = new List<string>();

	// The amount being counted up, zero unless the reward is animating
	private int m_MysteryBoxTarget;
	// The text that replaces the value box type
	private string m_MysteryBoxType;
	// The time till the animation has finished playing
	private float m_MysteryBoxAnimRemain;
	// The model of the prize being shown
	private Transform m_MysteryBoxPrizeModel;
	// Double the multiplyer
	private bool m_Double;

	protected override string m_ScreenName
	{
		get { return "MysteryBoxInternal"; }
	}

	private float m_DesiredFov = 35f;
	
	public override void ShowMenu()
	{
		m_Contents.SetActive(true);
		m_MysteryBoxPrizeModel = null;
		m_DoubleButton.SetActive(true);
		m_CharacterUnlock.Clear();
		base.ShowMenu();
	}
	
	public override void ShowMenu_InvokeNextFrame()
	{
		SetupMysteryBox();
	}
	
	public override void HideMenu()
	{
		base.HideMenu();
		m_Popup = false;
	}

	protected override void BackButton()
	{
		// Collect or continue the mystery box depending on the button available
		if (m_CollectButton.gameObject.activeSelf)
		{
			MysteryBoxCollect();
		}
		else if (m_ContinueButton.gameObject.activeSelf)
		{
			MysteryBoxTapToContinue();
		}
	}
	
	public void Update()
	{
		// Any value > 0 indicates it is animating
		if(IsScreenActive && m_MysteryBoxTarget > 0)
		{
			MysteryBoxUpdate();
		}
	}

	public void AddPendingMysteryBoxPrize(MysteryBox.PrizeInstance lPrize, Action lOnPrizeAwarded = null, bool lSkipCollectButton = false, AudioPoolClip lOpenAudio = null)
	{
		m_MysteryBoxQueue.Add(new PrizeJob()
		                      {
			Prize = lPrize,
			OnAwarded = lOnPrizeAwarded,
			SkipCollectButton = lSkipCollectButton,
			OpenAudio = lOpenAudio
		});
	}
	
	// Shows the mystery box prize
	public void SetupMysteryBox()
	{
		UIPanel heartPanel = DisplayPanel("MysteryBox", true);
		// Double is off by default
		m_Double = false;
		
		// Defaults
		m_RewardLabel.text = string.Empty;
		m_ContinueButton.SetActive(false);
		m_TapLabel.gameObject.SetActive(true);
		m_CollectButton.SetActive(true);
		m_DoubleButton.SetActive(false);
		
		// Hide our main cut scene
		UiInstance.m_MainCameraGO.SetActive(false);
		// Stop our cutscene camera so we are still in control of the sequence of events
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCameraGameObject = true;
		// Force the camera to be injected to the front during this sequence
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.depth = 15;
		// The mystery box cut scene
		HugoController.Instance.m_CutsceneMysteryBox.SetActive(true);
		// Turn starburst effect on, and turn off all other children
		for (int a = 0; a < HugoController.Instance.m_CutsceneMysteryBox.transform.childCount; a++)
		{
			if (HugoController.Instance.m_CutsceneMysteryBox.transform.GetChild(a).name == "StarburstMysteryBox")
			{
				HugoController.Instance.m_CutsceneMysteryBox.transform.GetChild(a).gameObject.SetActive(true);
			}
			else
			{
				HugoController.Instance.m_CutsceneMysteryBox.transform.GetChild(a).gameObject.SetActive(false);
			}
		}
		CurrentPrize.boxUIData.box3dModel.SetActive(true);

		//Make all scene objects curve
		SingletonMonoBehaviour<CameraController>.Instance.CurveWorld = true;

		// Collect prize if we have already viewed the box
		if (CurrentPrizeJob.SkipCollectButton)
		{
			MysteryBoxCollect();
		}
	}
	
	// Animates the reward
	public void MysteryBoxCollect()
	{
		// Remove buttons
		m_CollectButton.SetActive(false);
		m_TapLabel.gameObject.SetActive(false);
		
		if (SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.RewardPrize(CurrentPrize))
		{
			string charName = CurrentPrize.prizeData.localisedName.Replace("MysteryBox_", string.Empty);
			if(!m_CharacterUnlock.Contains(charName))
			{
				m_CharacterUnlock.Add(charName);
			}
		}

		if (CurrentPrizeJob.OnAwarded != null)
		{
			CurrentPrizeJob.OnAwarded();
		}

		if (m_MysteryBoxPrizeModel == null)
		{
			GameObject prizeObject = (GameObject)GameObject.Instantiate(CurrentPrize.prizeUIData.rewardModelPrefab);
			m_MysteryBoxPrizeModel = prizeObject.transform;
		}
		m_MysteryBoxPrizeModel.ObjectAttach(HugoController.Instance.m_CutsceneMysteryBox.transform);
		CurrentPrize.boxUIData.box3dModel.SetActive(false);
		m_MysteryBoxPrizeModel.gameObject.SetActive(true);    
		
		// Add the multiplyer, remove the double button
		m_MysteryBoxTarget = CurrentPrize.quantity;
		if (m_Double)
		{
			m_MysteryBoxTarget = m_MysteryBoxTarget << 1;
			m_DoubleButton.SetActive(false);
		}
		else
		{
			if (CurrentPrize.prizeData.localisedName == "MysteryBox_Coin")
			{
				m_DoubleButton.SetActive(MenuAdAvailable());
			}
			else
			{
				m_DoubleButton.SetActive(false);
			}
		}
		
		// Find the localised text for the value type
		m_MysteryBoxType = LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize");
		
		// Play the animation
		m_MysteryBoxAnimRemain = kMysteryBoxAnimDuration;

		// Reveal the prize using a supernova!! at the top
		Transform itemParticleRoot = HugoController.Instance.m_CutsceneMysteryBox.transform.FindChild("OpenEffect");
		itemParticleRoot.gameObject.SetActive(true);
		ParticleSystem particles = itemParticleRoot.GetComponent<ParticleSystem>();
		particles.Play();

		if (CurrentPrizeJob.OpenAudio != null)
		{
			CurrentPrizeJob.OpenAudio.PlayClip(null);
		}
		else
		{
			m_DefaultOpenAudio.PlayClip(null);
		}
	}
	
	// Tap the screen to continue
	public void MysteryBoxTapToContinue()
	{
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		MysteryBoxFadeToBlackComplete();
	}
	//Fade to black we need to clean up and turn on our cutscene
	void MysteryBoxFadeToBlackComplete()
	{
		// Remove the mystery box prize model
		GameObject.Destroy (m_MysteryBoxPrizeModel.gameObject);

		// Disable current
		m_MysteryBoxTarget = 0;
		m_MysteryBoxQueue.RemoveAt(0);

		if (CurrentPrize != null)
		{
			// Setup next
			SetupMysteryBox();
		}
		else
		{
			// Prevent from calling any updates on the tick
			CancelInvoke();
			
			SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
			if(m_CharacterUnlock.Count > 0)
			{
				m_Contents.SetActive(false);
				for (int i = 0; i < m_CharacterUnlock.Count; i++)
				{
					if(!string.IsNullOrEmpty(m_CharacterUnlock[i]))
					{
						UISingletonItemScreen<TokenUnlock>.Instance.ShowTokenUnlock(m_CharacterUnlock[i], MysteryBoxExitCallback);
					}
				}
			}
			else
			{
				MysteryBoxExitCallback();
			}
		}
	}
	
	public void MysteryBoxExitCallback()
	{
		UiInstance.m_MainCameraGO.SetActive(true);
		
		// Remove any textures in scratch
		Resources.UnloadUnusedAssets();
		
		// Go back to menu
		HideMenu();

		//Make all scene objects flatten out again
		SingletonMonoBehaviour<CameraController>.Instance.CurveWorld = false;
	}
	
	private void MysteryBoxUpdate()
	{
		m_MysteryBoxAnimRemain -= Time.deltaTime;
		
		// Grow the mystery box
		float scale = mysteryBoxScaleAnimation.Evaluate((kMysteryBoxAnimDuration-m_MysteryBoxAnimRemain)/kMysteryBoxAnimDuration);
		m_MysteryBoxPrizeModel.localScale = Vector3.one*scale;
		
		if (m_MysteryBoxAnimRemain <= 0)
		{
			m_MysteryBoxAnimRemain = 0.0f;
			m_RewardLabel.text = string.Format(m_MysteryBoxType, m_MysteryBoxTarget, LocalisationManager.Instance.GetLocalisationPlural(CurrentPrize.prizeData.localisedName, m_MysteryBoxTarget));
			m_MysteryBoxTarget = 0; // Remove the box animation, and allow tap
			m_ContinueButton.gameObject.SetActive(true);
		}
		else
		{
			int TruncatedValue = m_MysteryBoxTarget;
			// Truncates the points awarded for smaller numbers
			if (m_MysteryBoxTarget > 10)
			{
				TruncatedValue = (int)(Mathf.Lerp(0, m_MysteryBoxTarget, 1.0f - (m_MysteryBoxAnimRemain / kMysteryBoxAnimDuration)));
			}
			m_RewardLabel.text = string.Format(m_MysteryBoxType, TruncatedValue, LocalisationManager.Instance.GetLocalisationPlural(CurrentPrize.prizeData.localisedName, TruncatedValue));
		}
	}
	
	// Callback for the double now button
	public void DoubleNowPressed()
	{
		SingletonMonoBehaviour<MiderelAdverts>.Instance.DisplayAdvert(
			MiderelAdverts.AdSector.DOUBLE_MYSTERYBOX_VIDEO,
			_DoubleVideoCallback
			) ;
	}
	
	private void _DoubleVideoCallback(BrivaRo.Adverts.AdvertDisplayResult lResult)
	{
		if(lResult == BrivaRo.Adverts.AdvertDisplayResult.Success)
		{
			m_Double = true;
			MysteryBoxCollect();
		}
		else
		{
			UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
				LocalisationManager.Instance.GetLocalisation("Error_Title"), 
				LocalisationManager.Instance.GetLocalisation("NoAd"),
				null, 
				null
				);
		}
	}

	private static bool MenuAdAvailable()
	{
		return SingletonMonoBehaviour<MiderelAdverts>.Instance.IsAdSectorAvailable(MiderelAdverts.AdSector.DOUBLE_MYSTERYBOX_VIDEO);
	}

	public EvneDor.Store.Core.StoreItem NextUnlockItem()
	{
		var items = StoreManager.Instance.StoreFrontList.SelectMany(lStoreFront => lStoreFront.Items.Where(lItem => lItem.ItemEnabled && lItem.Costs.Length > 0 && lItem.Costs[0] is EvneDor.MiderelTrollRace2.StoreItems.TokenPackage && lItem.CheckCharacter(CharacterManager.Instance.CharacterName) && !User.Instance.CheckPurchase(((EvneDor.Store.Core.ClientStoreItem)lItem).ItemId))).OrderBy(lItem => ((EvneDor.MiderelTrollRace2.StoreItems.TokenPackage)lItem.Costs[0]).Tokens).ToArray();

		var nextItem = items.FirstOrDefault();
		return nextItem;
	}

	class PrizeJob
	{
		public MysteryBox.PrizeInstance Prize;
		public Action OnAwarded;
		public bool SkipCollectButton;
		public AudioPoolClip OpenAudio;
	}
}

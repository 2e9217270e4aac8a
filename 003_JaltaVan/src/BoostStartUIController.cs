/*
 * Shows the boost-start and score-boost buttons for a short window when a run begins, and after
 * each use shows a gauge of how many were used this run. SetState switches between hidden, the
 * opening button window and the post-use gauge panel, and each state starts a countdown that
 * Update runs down until the panel hides itself. The button triggers spend one item from the
 * user's stored setting, re-read the stock into the UI, and move to the gauge state. Only an
 * Intro-to-Endless state change with the tutorial complete opens the window; any other game state
 * hides it.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Stores;

public class BoostStartUIController : SingletonMonoBehaviour<BoostStartUIController>
{
	/// <summary>
	/// Inactive hides everything, Active is the opening window with the buttons, and Panel adds the
	/// gauges after a boost is used.
	/// </summary>
	public enum PanelState
	{
		Inactive,
		Active,
		Panel
	}

	[SerializeField]
	private float m_StartTime = 2;

	[SerializeField]
	private float m_RepeatTime = 2;

	GameObject m_BoostPanelGauge = null;
	GameObject m_BoostRoot = null;

	PanelState panelState;
	bool m_UnpauseNextFrame = false;
	float m_SelectabilityCountdown = 0;

	// Boost Start stuff
	private BoxCollider2D m_BoostStartBoxCollider2D = null;
	private UIWidget m_BoostStartUIWidget = null;
	private GameObject m_LabelBoostStarts = null;
	private int m_BoostsStartUsedThisRun = 0;

	[SerializeField]
	private GameObject[] m_BoostStartGuages;

	/// <summary>
	/// ObscuredInt keeps the stock obscured in memory; it is cast to int for comparisons.
	/// </summary>
	private ObscuredInt m_BoostStartInventory = 0;

	// Boost Score stuff
	private BoxCollider2D m_BoostScoreBoxCollider2D = null;
	private UIWidget m_BoostScoreUIWidget = null;
	private int m_BoostsScoreUsedThisRun = 0;

	[SerializeField]
	private GameObject[] m_BoostScoreGuages;

	private ObscuredInt m_BoostScoreInventory = 0;

	//=======================================================================================
	private void Start()
	{
		base.Awake();

		m_BoostRoot = Transform_FindInChildren.FindInChildren(this.transform, "BottomLeft").gameObject;
		m_BoostPanelGauge = SingletonMonoBehaviour<UI>.Instance.GetPanel("BoostStartGauge").gameObject;

		GameObject lBoostStart = Transform_FindInChildren.FindInChildren(this.transform, "BoostStart").gameObject;
		this.m_BoostStartBoxCollider2D = lBoostStart.GetComponent<BoxCollider2D>();
		this.m_BoostStartUIWidget = lBoostStart.GetComponent<UIWidget>();


		GameObject lBoostScore = Transform_FindInChildren.FindInChildren(this.transform, "BoostScore").gameObject;
		this.m_BoostScoreBoxCollider2D = lBoostScore.GetComponent<BoxCollider2D>();
		this.m_BoostScoreUIWidget = lBoostScore.GetComponent<UIWidget>();

		// Start Inactive
		this.SetState(PanelState.Inactive);

		SingletonMonoBehaviour<GameController>.Instance.OnDidBeginState += this.OnGameStateChanged;
	}

	private void Update()
	{
		if (panelState == PanelState.Inactive)
			return;

		if(m_UnpauseNextFrame)
		{
			if (Time.timeScale <= 0)
			{
				SingletonMonoBehaviour<UI>.Instance.Unpause(true);
			}
			m_UnpauseNextFrame = false;
		}

		// Time.deltaTime is zero while timeScale is zero, so the countdown stands still during a
		// pause.
		m_SelectabilityCountdown -= Time.deltaTime;
		if (m_SelectabilityCountdown <= 0)
		{
			SetState(PanelState.Inactive);
			return;
		}

		if(Time.timeScale <= 0)
		{
			m_BoostPanelGauge.SetActive(false);
			m_BoostRoot.SetActive(true);
		}
		else
		{
			// Each button is usable while stock remains and fewer than three have been used this
			// run; this check runs again every unpaused frame, so it overrides the plain stock
			// check in the Update...Button methods.
			if ((int)this.m_BoostStartInventory > 0 && this.m_BoostsStartUsedThisRun < 3)
			{
				// Only writes the collider and alpha when the enabled state changes.
				if (this.m_BoostStartBoxCollider2D.enabled == false)
				{
					this.m_BoostStartBoxCollider2D.enabled = true;
					this.m_BoostStartUIWidget.alpha = 1;
				}
			}
			else if (this.m_BoostStartBoxCollider2D.enabled == true)
			{
				this.m_BoostStartBoxCollider2D.enabled = false;
				this.m_BoostStartUIWidget.alpha = 0.5f;
			}

			if ((int)this.m_BoostScoreInventory > 0 && this.m_BoostsScoreUsedThisRun < 3)
			{
				if (this.m_BoostScoreBoxCollider2D.enabled == false)
				{
					this.m_BoostScoreBoxCollider2D.enabled = true;
					this.m_BoostScoreUIWidget.alpha = 1;
				}
			}
			else if (this.m_BoostScoreBoxCollider2D.enabled == true)
			{
				this.m_BoostScoreBoxCollider2D.enabled = false;
				this.m_BoostScoreUIWidget.alpha = 0.5f;
			}
		}
	}

	//=======================================================================================
	public void SetState(PanelState pNewState)
	{
		switch (pNewState)
		{
			case PanelState.Active:

				m_SelectabilityCountdown = 5;

				m_BoostsStartUsedThisRun = 0;
				m_BoostsScoreUsedThisRun = 0;

				m_BoostRoot.SetActive(true);
				m_BoostPanelGauge.SetActive(false);

				UpdateBoostStartButton();
				UpdateBoostScoreButton();

				m_SelectabilityCountdown = m_StartTime;
				break;

			case PanelState.Panel:

				UpdateBoostStartPanelGauge();
				UpdateBoostScorePanelGauge();

				m_SelectabilityCountdown = m_RepeatTime;

				m_BoostRoot.SetActive(true);
				m_BoostPanelGauge.SetActive(true);
				break;

			case PanelState.Inactive:
				m_BoostRoot.SetActive(false);
				m_BoostPanelGauge.SetActive(false);
				break;
		}

		this.panelState = pNewState;
	}

	//=======================================================================================
	public void TriggerBoostStartCallback()
	{
		// The count is raised before SetState so the gauge for the new count animates in.
		this.m_BoostsStartUsedThisRun++;
		SetState(PanelState.Panel);
		SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_boostStart, 1);
		SingletonMonoBehaviour<PickupManager>.Instance.OnPickup(null, "Pickup_BoostStart", true);
		// Spends one from the stored setting, and the next line re-reads it so the label and
		// button match.
		SingletonMonoBehaviour<User>.Instance.DecrementSettingCloud("Boost_BoostStart", 1);
		this.UpdateBoostStartButton();
	}

	//=======================================================================================

	private void UpdateBoostStartPanelGauge()
	{
		// Enable or disable, based on how you have used booster in run                
		// Enable next boost start for each call
		for(int i = 1; i <= 3; i++)
		{
			if (i == m_BoostsStartUsedThisRun && !m_BoostStartGuages[i - 1].activeSelf)
            {
                TweenScale tweenScale = m_BoostStartGuages[i - 1].transform.GetChild(0).GetComponent<TweenScale>();
                tweenScale.ResetToBeginning();
				tweenScale.enabled = true;
                m_BoostStartGuages[i - 1].SetActive(i == m_BoostsStartUsedThisRun);
			}
			else if(i > m_BoostsStartUsedThisRun)
			{
				m_BoostStartGuages[i - 1].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Copies the saved stock into this controller, the UI singleton and the count label, and dims
	/// the button to half alpha at zero or below.
	/// </summary>
	private void UpdateBoostStartButton()
	{
		int l_NewAmount = 0;
		SingletonMonoBehaviour<User>.Instance.GetSetting("Boost_BoostStart", out l_NewAmount);
		this.m_BoostStartInventory = l_NewAmount;
		SingletonMonoBehaviour<UI>.Instance.m_BoostStarts = this.m_BoostStartInventory;
		SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel BoostStartCount").text = l_NewAmount.ToString();
		if ((int)this.m_BoostStartInventory <= 0)
		{
			this.m_BoostStartBoxCollider2D.enabled = false;
			this.m_BoostStartUIWidget.alpha = 0.5f;
		}
		else
		{
			this.m_BoostStartBoxCollider2D.enabled = true;
			this.m_BoostStartUIWidget.alpha = 1;
		}
	}

	//=======================================================================================
	public void TriggerBoostScoreCallback()
	{
		this.m_BoostsScoreUsedThisRun++;
		SetState(PanelState.Panel);
		SingletonMonoBehaviour<User>.Instance.DecrementSettingCloud("Boost_BoostScore", 1);
		this.UpdateBoostScoreButton();
		SingletonMonoBehaviour<UI>.Instance.GetHUDEndlessPage.ActivateScoreBoost();
	}

	//=======================================================================================
	private void UpdateBoostScorePanelGauge()
	{
		// Enable or disable, based on how you have used booster in run                
		// Enable next boost start for each call
		for (int i = 1; i <= 3; i++)
		{
			if (i == m_BoostsScoreUsedThisRun && !m_BoostScoreGuages[i - 1].activeSelf)
			{
                TweenScale tweenScale = m_BoostScoreGuages[i - 1].transform.GetChild(0).GetComponent<TweenScale>();
                tweenScale.ResetToBeginning();
				tweenScale.enabled = true;
                m_BoostScoreGuages[i - 1].SetActive(i == m_BoostsScoreUsedThisRun);
			}
			else if (i > m_BoostsScoreUsedThisRun)
			{
				m_BoostScoreGuages[i - 1].SetActive(false);
			}
		}
	}

	//=======================================================================================
	private void UpdateBoostScoreButton()
	{
		int l_NewAmount = 0;
		SingletonMonoBehaviour<User>.Instance.GetSetting("Boost_BoostScore", out l_NewAmount);
		SingletonMonoBehaviour<UI>.Instance.m_BoostsScore = this.m_BoostScoreInventory = l_NewAmount;
		SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel BoostScoreCount").text = l_NewAmount.ToString();
		if ((int)this.m_BoostScoreInventory <= 0)
		{
			this.m_BoostScoreBoxCollider2D.enabled = false;
			this.m_BoostScoreUIWidget.alpha = 0.5f;
		}
		else
		{
			this.m_BoostScoreBoxCollider2D.enabled = true;
			this.m_BoostScoreUIWidget.alpha = 1;
		}
	}

	//////////////////////////////////////////////////////////////////////////
	// Refresh whenever a new level state is achieved.
	private void OnGameStateChanged(GameController.State pPrev, GameController.State pNewState)
	{
		// Opens the window only on Endless entered straight from Intro with the tutorial complete;
		// reaching Endless from any other state, or entering any other state, hides it.
		switch (pNewState)
		{
			case GameController.State.Endless:
				switch (pPrev)
				{
					case GameController.State.Intro:
						if (SingletonMonoBehaviour<GameController>.Instance.tutorialComplete)
							this.SetState(PanelState.Active);
						else
							this.SetState(PanelState.Inactive);
						break;

					default:
						this.SetState(PanelState.Inactive);
						break;
				}
				break;

			default:
				if (panelState != PanelState.Inactive)
					this.SetState(PanelState.Inactive);
				break;
		}
	}
}

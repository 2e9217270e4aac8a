/*
 * The in-run HUD. It keeps the run's score, coins and gems and shows them: AddScore adds plain
 * points, AddScoreMultiplier adds points times the runner's current score multiplier, and
 * AddToScoreMultiplier / ActivateScoreBoost raise that multiplier for the rest of the run. Coins
 * count double while the coin multiplier pickup is active; gems go straight into the player's
 * stock. Each timed pickup gets a bar from CreatePickupBar that follows the pickup's time left and
 * goes away when the pickup ends. Score carriers hand their points over in DestroyCarrier, and the
 * run's totals are added to the results metrics by SendMetrics.
 */
using System.Collections.Generic;
using UnityEngine;

public class HUDEndlessPage : UISingletonScreen<HUDEndlessPage>
{
    [Header("-= Labels =-")]
    [SerializeField] private UILabel m_ScoreLabel;
    [SerializeField] private UILabel m_CoinsLabel;
    [SerializeField] private UILabel m_GemsLabel;

    /// <summary>
    /// Score, coin and gem counters; hidden until the tutorial is complete.
    /// </summary>
    [SerializeField] private GameObject m_ScoreGroup;

    [Header("-= Multipliers =-")]
    [SerializeField] private GameObject m_CoinMultiplierIndicator;
    [SerializeField] private int m_CoinMultiplier = 2;
    [SerializeField] private GameObject m_ScoreBoostIndicator;
    /// <summary>
    /// How much one score boost adds to the score multiplier.
    /// </summary>
    [SerializeField] private int m_ScoreBoostAmount = 1;

    [Header("-= Pickup Bars =-")]
    [SerializeField] private PickupBar m_PickupBarTemplate;
    [SerializeField] private UIGrid m_PickupBarGrid;

    private const string kScoreMultiplierLabel = "ManagedLabel ScoreMultiplier";

    private class ActivePickupBar
    {
        public ePickups pickup;
        public PickupBar bar;
        public float time;
    }

    private readonly List<ActivePickupBar> m_PickupBars = new List<ActivePickupBar>();

    private int m_Score;
    private int m_Coins;
    private int m_Gems;
    private bool m_CoinMultiplierActive;

    private MetricStatInt m_MetricScore;
    private MetricStatInt m_MetricCoins;
    private MetricStatInt m_MetricGems;

    protected override string m_ScreenName
    {
        get { return "HUDEndless"; }
    }

    public int Score
    {
        get { return m_Score; }
    }

    public int Coins
    {
        get { return m_Coins; }
    }

    public void Initialise()
    {
        m_MetricScore = new MetricStatInt("Score");
        m_MetricCoins = new MetricStatInt("Coins");
        m_MetricGems = new MetricStatInt("Gems");

        if (m_PickupBarTemplate != null)
        {
            m_PickupBarTemplate.gameObject.SetActive(false);
        }

        Reset();
    }

    public override void ShowMenu()
    {
        base.ShowMenu();
        RefreshLabels();
    }

    /// <summary>
    /// The device's back key in a run does what the HUD's pause button does.
    /// </summary>
    protected override void BackButton()
    {
        UISingletonScreen<PauseMenu>.Instance.ShowMenu();
    }

    /// <summary>
    /// Clears the run: totals, multipliers, pickup bars.
    /// </summary>
    public void Reset()
    {
        m_Score = 0;
        m_Coins = 0;
        m_Gems = 0;

        SingletonMonoBehaviour<HugoController>.Instance.ResetSessionScoreMultipler();
        ActivateCoinMultiplier(false);
        if (m_ScoreBoostIndicator != null)
        {
            m_ScoreBoostIndicator.SetActive(false);
        }

        for (int i = m_PickupBars.Count - 1; i >= 0; --i)
        {
            RemovePickupBar(i);
        }

        if (m_ScoreGroup != null)
        {
            m_ScoreGroup.SetActive(SingletonMonoBehaviour<GameController>.Instance.tutorialComplete);
        }

        RefreshLabels();
        RefreshScoreMultiplier();
    }

    public void ResetMetrics()
    {
        m_MetricScore.Reset();
        m_MetricCoins.Reset();
        m_MetricGems.Reset();
    }

    public void SendMetrics(Dictionary<string, string> lParameters)
    {
        m_MetricScore.Metric(lParameters);
        m_MetricCoins.Metric(lParameters);
        m_MetricGems.Metric(lParameters);
    }

    /// <summary>
    /// The runner is down: carriers still in flight deliver their points now so the score is
    /// final.
    /// </summary>
    public void EndGame()
    {
        GrindScoreCarrier[] lCarriers = GetComponentsInChildren<GrindScoreCarrier>(false);
        for (int i = 0; i < lCarriers.Length; i++)
        {
            DestroyCarrier(lCarriers[i].gameObject);
        }
        RefreshLabels();
    }

    /// <summary>
    /// The tutorial part of the run is not scored: the score starts from here and the counters
    /// appear.
    /// </summary>
    public void TutorialComplete()
    {
        m_Score = 0;
        ResetMetrics();
        if (m_ScoreGroup != null)
        {
            m_ScoreGroup.SetActive(true);
        }
        RefreshLabels();
    }

    #region Score

    public void AddScore(int lPoints)
    {
        m_Score += lPoints;
        m_MetricScore.Increment(lPoints);
        RefreshLabels();
    }

    public void AddScoreMultiplier(int lPoints)
    {
        AddScore(lPoints * SingletonMonoBehaviour<HugoController>.Instance.CurrentScoreMultiplier);
    }

    public void AddToScoreMultiplier(int lAmount)
    {
        SingletonMonoBehaviour<HugoController>.Instance.IncrementSessionScoreMultiplier(lAmount);
        RefreshScoreMultiplier();
    }

    public void ActivateScoreBoost()
    {
        AddToScoreMultiplier(m_ScoreBoostAmount);
        if (m_ScoreBoostIndicator != null)
        {
            m_ScoreBoostIndicator.SetActive(true);
        }
    }

    #endregion

    #region Currency

    /// <summary>
    /// Coins picked up in the run; they are banked by the results screen.
    /// </summary>
    public void AddCoins(int lCoins)
    {
        if (m_CoinMultiplierActive)
        {
            lCoins *= m_CoinMultiplier;
        }
        m_Coins += lCoins;
        m_MetricCoins.Increment(lCoins);
        RefreshLabels();
    }

    public void AddGems(int lGems)
    {
        m_Gems += lGems;
        m_MetricGems.Increment(lGems);
        SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Gems", lGems);
        RefreshLabels();
    }

    public void ActivateCoinMultiplier(bool lState)
    {
        m_CoinMultiplierActive = lState;
        if (m_CoinMultiplierIndicator != null)
        {
            m_CoinMultiplierIndicator.SetActive(lState);
        }
    }

    #endregion

    #region Pickup Bars

    public PickupBar CreatePickupBar(ePickups lPickup, float lTime)
    {
        // A pickup collected again while its bar is up gets a fresh bar.
        for (int i = m_PickupBars.Count - 1; i >= 0; --i)
        {
            if (m_PickupBars[i].pickup == lPickup)
            {
                RemovePickupBar(i);
            }
        }

        GameObject lBarObject = Instantiate(m_PickupBarTemplate.gameObject);
        lBarObject.name = lPickup.ToString();
        Generic.ObjectAttach(lBarObject.transform, m_PickupBarGrid.transform);
        lBarObject.SetActive(true);

        PickupBar lBar = lBarObject.GetComponent<PickupBar>();
        if (lBar.icon != null)
        {
            UiInstance.SetSprite(lBar.icon, string.Format("Icon_Graphic_{0}", lPickup));
        }
        lBar.progress = 1f;
        if (lBar.tweenPosition != null)
        {
            lBar.tweenPosition.ResetToBeginning();
            lBar.tweenPosition.PlayForward();
        }
        if (lBar.tweenAlpha != null)
        {
            lBar.tweenAlpha.ResetToBeginning();
            lBar.tweenAlpha.PlayForward();
        }

        m_PickupBars.Add(new ActivePickupBar { pickup = lPickup, bar = lBar, time = lTime > 0f ? lTime : 1f });
        m_PickupBarGrid.repositionNow = true;
        return lBar;
    }

    private void RemovePickupBar(int lIndex)
    {
        PickupBar lBar = m_PickupBars[lIndex].bar;
        m_PickupBars.RemoveAt(lIndex);
        if (lBar != null)
        {
            UiInstance.DestroyItemNGUI(lBar.gameObject);
        }
        if (m_PickupBarGrid != null)
        {
            m_PickupBarGrid.repositionNow = true;
        }
    }

    private void Update()
    {
        if (m_PickupBars.Count == 0)
        {
            return;
        }

        PickupManager lPickupManager = SingletonMonoBehaviour<PickupManager>.Instance;
        for (int i = m_PickupBars.Count - 1; i >= 0; --i)
        {
            ActivePickupBar lActive = m_PickupBars[i];
            PickupManager.PickupHandler lHandler = lPickupManager.GetActivePickupHandler(lActive.pickup);
            if (lActive.bar == null || lHandler == null)
            {
                RemovePickupBar(i);
            }
            else
            {
                lActive.bar.progress = Mathf.Clamp01(lHandler.TimeLeft / lActive.time);
            }
        }
    }

    #endregion

    #region Carriers

    /// <summary>
    /// A score carrier has reached the counter: its points are added and it goes back to the
    /// pool of inactive carriers.
    /// </summary>
    public void DestroyCarrier(GameObject lCarrier)
    {
        GrindScoreCarrier lScoreCarrier = lCarrier.GetComponent<GrindScoreCarrier>();
        if (lScoreCarrier != null && lCarrier.activeSelf)
        {
            AddScore(lScoreCarrier.m_score);
        }
        lCarrier.SetActive(false);
    }

    /// <summary>
    /// Takes back every carrier still in flight without scoring it, for a new game.
    /// </summary>
    public void ReturnAllTokensToPool()
    {
        GrindScoreCarrier[] lCarriers = GetComponentsInChildren<GrindScoreCarrier>(false);
        for (int i = 0; i < lCarriers.Length; i++)
        {
            lCarriers[i].gameObject.SetActive(false);
        }
    }

    #endregion

    private void RefreshLabels()
    {
        if (m_ScoreLabel != null)
        {
            m_ScoreLabel.text = m_Score.ToString();
        }
        if (m_CoinsLabel != null)
        {
            m_CoinsLabel.text = m_Coins.ToString();
        }
        if (m_GemsLabel != null)
        {
            m_GemsLabel.text = m_Gems.ToString();
        }
    }

    private void RefreshScoreMultiplier()
    {
        UILabel lLabel = GetLabel(kScoreMultiplierLabel);
        if (lLabel != null)
        {
            lLabel.text = "x" + SingletonMonoBehaviour<HugoController>.Instance.CurrentScoreMultiplier;
        }
    }
}

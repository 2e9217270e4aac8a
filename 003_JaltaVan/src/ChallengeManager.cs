/*
 * Runs the server's challenges: the daily challenge and the timed event challenges, fetched with
 * an EventChallengeRequest once the server client is up. Progress is kept in ChallengeStats, one
 * bucket per challenge (DAILY for the daily one), whose stats are named "<goal>_<character>". A
 * challenge's goal is met when that stat, for its character or for all characters, reaches the
 * target, either in total or, for single-run challenges, within the run since ResetSingleRunStats.
 * A met goal is marked in its bucket so it pays once; the daily challenge pays its reward into the
 * player's currencies and raises the count of unseen rewards that the alert badge shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.Challenge;
using EvneDor.UserAccount.Common;
using UnityEngine;

public class ChallengeManager : SingletonMonoBehaviour<ChallengeManager>
{
    /// <summary>
    /// Reward kinds as the server names them.
    /// </summary>
    public enum ChallengeRewardType
    {
        Boosts,
        Coins,
        Gems,
        Skateboards,
    }

    /// <summary>
    /// Goal kinds as the server names them; each is also the start of its stats' names.
    /// </summary>
    public enum ChallengeGoalType
    {
        Coins,
        Distance,
        Score,
    }

    /// <summary>
    /// A challenge sent by a friend, with who sent it.
    /// </summary>
    public class FriendChallengeData
    {
        public BasicSocialUserInformation Challenger;
    }

    private const string kCompleteStat = "_complete";
    private const string kDailyIdStat = "_challengeId";

    /// <summary>
    /// Set when a run starts; the end of the run only reports challenge stats while it is set.
    /// </summary>
    public bool m_CanShowRewards;

    [SerializeField]
    private GameObject m_AlertBadge;
    [SerializeField]
    private UILabel m_AlertLabel;

    private readonly List<SelnorelChallengeBasic> m_EventChallenges = new List<SelnorelChallengeBasic>();
    private SelnorelChallengeDaily m_DailyChallenge;
    private readonly Dictionary<string, int> m_RunStartValues = new Dictionary<string, int>();
    private int m_AlertValue;

    public ChallengeStats Stats { get; private set; }

    public List<SelnorelChallengeBasic> EventChallenges
    {
        get { return m_EventChallenges; }
    }

    public FriendChallengeData ActiveFriendChallenge { get; private set; }

    private void Start()
    {
        Stats = new ChallengeStats();
        UpdateAlertValue(0);
        StartCoroutine(RequestChallenges());
    }

    private IEnumerator RequestChallenges()
    {
        while (SingletonMonoBehaviour<GameController>.Instance == null || SingletonMonoBehaviour<GameController>.Instance.fuzzNetter == null)
        {
            yield return null;
        }
        EventChallengeRequest lRequest = new EventChallengeRequest();
        lRequest.fuzznetRequestCompleteCallback = OnChallengesReceived;
        SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(lRequest);
    }

    private void OnChallengesReceived(EvneDor.FuzzNetRequest pRequest)
    {
        ChallengeResponse lResponse = pRequest.fuzznetResponse as ChallengeResponse;
        if (lResponse == null)
        {
            Debug.LogWarning("[Challenges] No challenges from the server: " + (pRequest.fuzznetError != null ? pRequest.fuzznetError.message : "no response"));
            return;
        }

        m_EventChallenges.Clear();
        m_DailyChallenge = null;
        if (lResponse.m_Challenges != null)
        {
            for (int i = 0; i < lResponse.m_Challenges.Length; ++i)
            {
                SelnorelChallengeBasic lChallenge = lResponse.m_Challenges[i];
                if (lChallenge is SelnorelChallengeDaily)
                {
                    m_DailyChallenge = (SelnorelChallengeDaily)lChallenge;
                }
                else if (lChallenge != null)
                {
                    m_EventChallenges.Add(lChallenge);
                }
            }
        }

        // A new daily challenge starts its bucket afresh.
        if (m_DailyChallenge != null && Stats.GetStatsValue(ChallengeStats.DAILY_CHALLENGE_ID, kDailyIdStat) != m_DailyChallenge.m_ChallengeID)
        {
            Stats.ResetDailyStats();
            Stats.AddToStats(ChallengeStats.DAILY_CHALLENGE_ID, kDailyIdStat, m_DailyChallenge.m_ChallengeID);
        }
    }

    private static string BucketOf(SelnorelChallengeBasic pChallenge)
    {
        return pChallenge is SelnorelChallengeDaily ? ChallengeStats.DAILY_CHALLENGE_ID : pChallenge.m_ChallengeID.ToString();
    }

    private IEnumerable<SelnorelChallengeBasic> AllChallenges()
    {
        if (m_DailyChallenge != null)
        {
            yield return m_DailyChallenge;
        }
        for (int i = 0; i < m_EventChallenges.Count; ++i)
        {
            yield return m_EventChallenges[i];
        }
    }

    /// <summary>
    /// The challenge's stat so far: its goal for its character, or summed over all characters.
    /// </summary>
    private int ProgressOf(SelnorelChallengeBasic pChallenge)
    {
        string lBucket = BucketOf(pChallenge);
        int lValue = string.IsNullOrEmpty(pChallenge.m_Character)
            ? Stats.GetTotalStatValueForKeysContaining(lBucket, pChallenge.m_GoalType + "_")
            : Stats.GetStatsValue(lBucket, pChallenge.m_GoalType + "_" + pChallenge.m_Character);
        return Mathf.Max(0, lValue);
    }

    /// <summary>
    /// Notes where every challenge stands as a run starts, for the single-run challenges.
    /// </summary>
    public void ResetSingleRunStats()
    {
        m_RunStartValues.Clear();
        if (Stats == null)
        {
            return;
        }
        foreach (SelnorelChallengeBasic lChallenge in AllChallenges())
        {
            m_RunStartValues[BucketOf(lChallenge)] = ProgressOf(lChallenge);
        }
    }

    /// <summary>
    /// Pays each challenge whose goal has just been met.
    /// </summary>
    public void CheckStatsForRewards()
    {
        foreach (SelnorelChallengeBasic lChallenge in AllChallenges())
        {
            string lBucket = BucketOf(lChallenge);
            if (lChallenge.m_IsComplete || Stats.GetStatsValue(lBucket, kCompleteStat) > 0)
            {
                continue;
            }
            int lProgress = ProgressOf(lChallenge);
            int lRunStart;
            if (lChallenge.m_InSingleRun && m_RunStartValues.TryGetValue(lBucket, out lRunStart))
            {
                lProgress -= lRunStart;
            }
            if (lProgress < lChallenge.m_TargetValue)
            {
                continue;
            }

            lChallenge.m_IsComplete = true;
            Stats.AddToStats(lBucket, kCompleteStat, 1);
            SelnorelChallengeDaily lDaily = lChallenge as SelnorelChallengeDaily;
            if (lDaily != null && lDaily.m_Reward != null && !lDaily.m_Reward.m_IsCollected)
            {
                GiveReward(lDaily.m_Reward);
            }
            UpdateAlertValue(1);
        }
    }

    private void GiveReward(SelnorelChallengeReward pReward)
    {
        string lSetting;
        switch ((ChallengeRewardType)Enum.Parse(typeof(ChallengeRewardType), pReward.m_RewardType))
        {
            case ChallengeRewardType.Coins:
                lSetting = "Currency_Coins";
                break;
            case ChallengeRewardType.Gems:
                lSetting = "Currency_Gems";
                break;
            case ChallengeRewardType.Boosts:
                lSetting = "Boost_BoostStart";
                break;
            default:
                lSetting = "Boost_Skateboard";
                break;
        }
        SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud(lSetting, pReward.m_RewardValue);
        pReward.m_IsCollected = true;
    }

    /// <summary>
    /// Friend challenges belong to the Facebook account: they go with it, and the challenges are
    /// fetched again for the account now in use.
    /// </summary>
    public void RespondToFacebookLogout()
    {
        ActiveFriendChallenge = null;
        StartCoroutine(RequestChallenges());
    }

    /// <summary>
    /// Adds to the count of rewards not yet seen (0 only redraws it) and shows it on the badge.
    /// </summary>
    public void UpdateAlertValue(int pChange)
    {
        m_AlertValue = Mathf.Max(0, m_AlertValue + pChange);
        if (m_AlertBadge != null)
        {
            m_AlertBadge.SetActive(m_AlertValue > 0);
        }
        if (m_AlertLabel != null)
        {
            m_AlertLabel.text = m_AlertValue.ToString();
        }
    }
}

/*
 * A friends-leaderboard row that, besides the name, score and rank of LeaderboardTile, shows how
 * many runs the friend has made that the player can collect coins for. The collect button shows
 * while that count is above zero, and the poke button while the friend has not been poked within
 * m_PokeCooldownHours (the "LastPoke-<friend id>" setting); the player's own row has neither.
 * Both buttons run the delegates handed to Init.
 */
using System;
using System.Collections.Generic;
using EvneDor.Leaderboards.Standard;
using UnityEngine;

public class RunCountLeaderboardTile : LeaderboardTile
{
    [Header("-Run Count-")]
    public UILabel m_RunCountLabel;
    public UIButton m_CollectButton;
    public UIButton m_PokeButton;
    [SerializeField] private float m_PokeCooldownHours = 24f;

    private LeaderboardEntry m_Entry;
    private bool m_CanCollect;

    public void Init(LeaderboardEntry lEntry, int lRunCount, int lRank, Color lRowColour, Color lRowFgColour, EventDelegate lCollectCallback, EventDelegate lPokeCallback, MonoBehaviour lCoroutineOwner)
    {
        m_Entry = lEntry;
        // The caller has already picked the colours for the player's own row.
        base.Init(lEntry, lRank.ToString(), lRowColour, lRowFgColour, lRowColour, lRowFgColour, lCoroutineOwner);

        m_CanCollect = lCollectCallback != null && !lEntry.IsMe;
        if (m_CollectButton != null)
        {
            m_CollectButton.onClick = m_CanCollect ? new List<EventDelegate> { lCollectCallback } : new List<EventDelegate>();
        }

        if (m_PokeButton != null)
        {
            bool lCanPoke = lPokeCallback != null && !lEntry.IsMe && !PokedRecently();
            m_PokeButton.onClick = lCanPoke ? new List<EventDelegate> { lPokeCallback } : new List<EventDelegate>();
            m_PokeButton.gameObject.SetActive(lCanPoke);
        }

        RefreshUI(lRunCount);
    }

    public void RefreshUI(int lRunCount)
    {
        if (m_RunCountLabel != null)
        {
            m_RunCountLabel.text = lRunCount.ToString();
        }
        if (m_CollectButton != null)
        {
            m_CollectButton.gameObject.SetActive(m_CanCollect && lRunCount > 0);
        }
    }

    private bool PokedRecently()
    {
        if (m_Entry.User == null || string.IsNullOrEmpty(m_Entry.User.Identifier))
        {
            return false;
        }

        long lLastPoke = 0;
        if (!SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format("LastPoke-{0}", m_Entry.User.Identifier), out lLastPoke))
        {
            return false;
        }

        DateTime lPokeTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(lLastPoke);
        return EvneDor.FuzzNetTime.UtcNow - lPokeTime < TimeSpan.FromHours(m_PokeCooldownHours);
    }
}

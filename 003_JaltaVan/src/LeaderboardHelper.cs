/*
 * Fetches the friends leaderboard and the friends' race counts from the game's server. Each call
 * answers once: with the entries (the leaderboard sorted by score, best first) or with null when
 * the request failed or the server could not be reached.
 */
using System;
using EvneDor;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using EvneDor.Leaderboards.Standard;

public static class LeaderboardHelper
{
    /// <summary>
    /// The player's friends' best scores on the single-run leaderboard, which every finished run
    /// submits to; pIncludeMe adds the player's own entry, marked IsMe.
    /// </summary>
    public static void GetFriendsLeaderboard(bool pIncludeMe, Action<LeaderboardEntry[]> pOnComplete)
    {
        GetFriendsLeaderboard lRequest = new GetFriendsLeaderboard
        {
            LeaderboardKey = LeaderboardType.Single.ToString(),
            IncludeMe = pIncludeMe,
        };
        Send(lRequest, delegate(FuzzNetRequest lDone)
        {
            GetLeaderboardResponse lResponse = lDone.fuzznetResponse as GetLeaderboardResponse;
            LeaderboardEntry[] lEntries = null;
            if (lDone.fuzznetError == null && lResponse != null)
            {
                lEntries = DescendingBubbleSortByResultValue(lResponse.Entries ?? new LeaderboardEntry[0]);
            }
            pOnComplete(lEntries);
        });
    }

    /// <summary>
    /// How many races each friend has run since the player last collected them.
    /// </summary>
    public static void GetFriendsRunCounts(Action<FriendRunCounter[]> pOnComplete)
    {
        Send(new GetFriendRaceCounts(), delegate(FuzzNetRequest lDone)
        {
            GetFriendRaceCountsResponse lResponse = lDone.fuzznetResponse as GetFriendRaceCountsResponse;
            FriendRunCounter[] lCounters = null;
            if (lDone.fuzznetError == null && lResponse != null)
            {
                lCounters = lResponse.Counters ?? new FriendRunCounter[0];
            }
            pOnComplete(lCounters);
        });
    }

    /// <summary>
    /// Sorts the entries in place by score, highest first, keeping the order of equal scores.
    /// </summary>
    public static LeaderboardEntry[] DescendingBubbleSortByResultValue(LeaderboardEntry[] pEntries)
    {
        for (int lEnd = pEntries.Length - 1; lEnd > 0; lEnd--)
        {
            bool lSwapped = false;
            for (int i = 0; i < lEnd; i++)
            {
                if (pEntries[i].Score < pEntries[i + 1].Score)
                {
                    LeaderboardEntry lTemp = pEntries[i];
                    pEntries[i] = pEntries[i + 1];
                    pEntries[i + 1] = lTemp;
                    lSwapped = true;
                }
            }
            if (!lSwapped)
            {
                break;
            }
        }
        return pEntries;
    }

    private static void Send(FuzzNetRequest pRequest, Action<FuzzNetRequest> pOnComplete)
    {
        pRequest.fuzznetRequestCompleteCallback = pOnComplete;
        GameController.Instance.fuzzNetter.Send(pRequest, new BasicSelnoRelter.Options
        {
            networkErrorAsSelnoRelError = true
        });
    }
}

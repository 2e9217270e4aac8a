/*
 * Builds the friends leaderboard once the page is connected. It first fetches friend scores and
 * then their run counts, and it rebuilds the grid only if both calls succeed and the page is still
 * active. Each row is matched to its friend's run counter by user identifier and gets NGUI
 * callbacks bound to OnPoke and OnCollect. Poking sends a request, stores the poke time in a user
 * setting and hides the pressed button. Collecting sends a request and, on success, zeroes the
 * count, credits coins and refreshes the row.
 */
using System;
using System.Collections.Generic;
using Telririo.Games.MiderelTrollRace;
using EvneDor;
using EvneDor.MiderelTrollRace2.FriendInteraction;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using EvneDor.Leaderboards.Standard;
using SSTools;
using UnityEngine;

public class FriendsPage : SocialPageBase
{
    /// <summary>
    /// After the grid is reset it is moved down by this many units; a negative value moves it up
    /// instead.
    /// </summary>
    [SerializeField] private float m_RepositionOffset;

    /// <summary>
    /// m_RowColour is used for other players' rows and m_MeRowColour for the player's own row,
    /// chosen by LeaderboardEntry.IsMe.
    /// </summary>
    [Header("-= Colours =-")]
    [SerializeField] protected ColourData m_RowColour = new ColourData { BgColor = new Color(0.77f, 0.77f, 0.77f, 1f), FgColor = new Color(1, 1, 1, 1) };
    [SerializeField] protected ColourData m_MeRowColour = new ColourData { BgColor = new Color(0.33f, 0.41f, 0.8f, 1f), FgColor = new Color(1, 1, 1, 1) };

#region Overrides

    protected override void OnConnected()
    {
        base.OnConnected();

        // The run-count request is nested inside the score callback, so it is only sent after
        // scores have arrived without error.
        LeaderboardHelper.GetFriendsLeaderboard(true, delegate(LeaderboardEntry[] lScores)
        {
            if (lScores == null)
            {
                _DisplayError(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_LeaderboardRefreshing));
            }
            else
            {
                LeaderboardHelper.GetFriendsRunCounts(delegate (FriendRunCounter[] lRuns)
                {
                    if (lRuns == null)
                    {
                        _DisplayError(
                            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(
                                LocalisationEnum.Error_LeaderboardRefreshing));
                    }
                    else if (lRuns.Length == 0)
                    {
                        _DisplayError(
                            SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(
                                LocalisationEnum.None));
                    }
                    else if (gameObject.activeSelf)
                    {
                        _GenerateFriendsLeaderboardContent(lScores, lRuns);
                    }
                });
            }
        });
    }

    private void _GenerateFriendsLeaderboardContent(LeaderboardEntry[] lScores, FriendRunCounter[] lRunCounts)
    {
        // Old rows are cleared first, so a second connect does not duplicate entries.
        Generic.DestroyChildren(m_FFGrid.transform);
        for (int i = 0; i < lScores.Length; i++)
        {
            LeaderboardEntry lDatum = lScores[i];
            GameObject leaderBoardEntry = (GameObject)Instantiate(m_ListTemplate);
            leaderBoardEntry.name = string.Format("LBEntry_{0}", i);
            Generic.ObjectAttach(leaderBoardEntry.transform, m_FFGrid.transform);

            FriendRunCounter friend = null;
            // This linear search keys on user identifier; when nothing matches, friend stays null
            // and the row shows a count of 0.
            for (int j = 0; j < lRunCounts.Length; j++)
            {
                if (lRunCounts[j].User.Identifier.Equals(lScores[i].User.Identifier))
                {
                    friend = lRunCounts[j];
                    break;
                }
            }

            RunCountLeaderboardTile info = leaderBoardEntry.GetComponent<RunCountLeaderboardTile>();

            // NGUI binds the method by name, and parameters[0] holds the argument passed when the
            // button is clicked.
            EventDelegate collectCallback = new EventDelegate(this, "OnCollect");
            collectCallback.parameters[0].value = friend;

            EventDelegate pokeCallback = new EventDelegate(this, "OnPoke");
            pokeCallback.parameters[0].value = friend;
            // With no usable identifier the poke callback is removed, but the collect callback
            // stays bound.
            if (friend == null || friend.User == null || string.IsNullOrEmpty(friend.User.Identifier))
            {
                pokeCallback = null;
            }

            ColourData lRowColour = lDatum.IsMe? m_MeRowColour : m_RowColour;
            // The rank is the index plus one, so the first entry shows as 1.
            info.Init(lDatum, friend == null? 0 : friend.Count, i + 1, lRowColour.BgColor, lRowColour.FgColor, collectCallback, pokeCallback, this);
        }

        // The drag control is turned on only when there is at least one row.
        if (lScores.Length > 0)
        {
            m_DragControll.SetActive(true);
        }

        // The table is laid out before the grid resets its position, so the reset sees the final
        // row layout.
        m_ItemTable.Reposition();
        m_FFGrid.ResetPosition();

        m_FFGrid.transform.localPosition -= Vector3.up * m_RepositionOffset;

        m_LoadingIndicator.SetActive(false);

        SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(GetComponent<UIPanel>());
    }
#endregion

    public void OnPoke(FriendRunCounter lFriendRunCounter)
    {
        string tid = lFriendRunCounter.User.Identifier;
        string lPlayerName;
        // The player's name comes from the FacebookName setting and fills the {0} placeholder of
        // the PokeMessage text.
        SingletonMonoBehaviour<User>.Instance.GetSetting("FacebookName", out lPlayerName);

        string pokeMsg = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("PokeMessage"), lPlayerName);

        PokeFriend pokeRequest = new PokeFriend(tid)
        {
            fuzznetRequestCompleteCallback = delegate(EvneDor.FuzzNetRequest lReq)
            {
                // Because the send options turn network errors into fuzznet errors, a network
                // failure arrives here as FuzznetNetworkAccessError and is logged and reported as
                // PokeFriendFailed.
                if (lReq.fuzznetResponse == null || lReq.fuzznetError is SelnorelNetworkAccessError)
                {
                    Debug.LogError("Could not poke friend. " + lReq.fuzznetError.message);
                    MetricsManager.LogEventWithParameters("PokeFriendFailed", new Dictionary<string, string>
                    {
                        {"Error Message", lReq.fuzznetError.message}
                    });
                }
                else
                {
                    MetricsManager.LogEvent("PokeFriend");
                }
            }
        };

        SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(pokeRequest, new BasicSelnoRelter.Options { networkErrorAsSelnoRelError = true });

        // The poke time is stored as milliseconds since the Unix epoch, read from
        // FuzzNetTime.UtcNow, under the key LastPoke-<friend id>.
        SingletonMonoBehaviour<User>.Instance.SetSetting(string.Format("LastPoke-{0}", tid), (long)(FuzzNetTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);

        // Clearing the handlers and hiding the button stops this tile from poking the same friend
        // again until the list is rebuilt.
        UIButton.current.onClick.Clear();
        UIButton.current.gameObject.SetActive(false);
    }

    private void OnCollect(FriendRunCounter lFriendRunCounter)
    {
        // UIButton.current is only set during the click, so the button is captured now for use in
        // the later response callback.
        UIButton activeButton = UIButton.current;

        CollectFriendRaceCount request = new CollectFriendRaceCount()
        {
            Identifiers = new[] {lFriendRunCounter.User.Identifier},
            fuzznetRequestCompleteCallback = delegate (EvneDor.FuzzNetRequest lReq)
            {
                // Any error leaves the coin balance and the friend's count unchanged.
                if (lReq.fuzznetError != null)
                {
                    MoonBug.LogWarning("[Leaderboards]Error collecting from friend: " + lReq.fuzznetError.message);
                    return;
                }

                const int lCashout = 250;
                // The shared counter object is zeroed along with the tile, so data and display
                // agree.
                lFriendRunCounter.Count = 0;

                SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Coins", lCashout);
                RunCountLeaderboardTile lTile = activeButton.GetComponentInParent<RunCountLeaderboardTile>();
                lTile.RefreshUI(0);
            }
        };
        SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(request, new BasicSelnoRelter.Options() { networkErrorAsSelnoRelError = true});
    }
}

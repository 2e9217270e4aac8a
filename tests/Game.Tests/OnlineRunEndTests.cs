/*
 * Plays one run against the server and checks that its score reaches the friends leaderboard. The
 * constructor only points the client at the shared server; the test boots, waits for a session,
 * plays, declines the revive and reads the board back.
 */
using EvneDor.Leaderboards.Standard;
using UnityEngine.Host;
using Xunit;

public class OnlineRunEndTests : SceneTest, IClassFixture<ServerProcess>
{
    public OnlineRunEndTests(ServerProcess lServer)
    {
        lServer.PointClientHere();
    }

    [Fact]
    public void TheResultsSubmitTheRunsScoreToTheServer()
    {
        Boot();
        Assert.True(Wait(() => Game.fuzzNetter.Session != null));
        User.Instance.SetSettingCloud("Currency_Gems", 0);
        StartRun();
        HUDEndlessPage.Instance.AddScore(500);
        Crash();
        Assert.True(Engine.RunUntil(() => SaveMeScreen.Instance.IsScreenActive, 10));
        Click("SaveMeScreen/SaveMe/NoThanks");
        Assert.True(Engine.RunUntil(() => ScoreEndFlow.Instance.IsScreenActive, 300));
        int lScore = HUDEndlessPage.Instance.Score;

        // The player's own entry on the board, asked for again until the submission has landed.
        LeaderboardEntry[] lEntries = new LeaderboardEntry[0];
        Assert.True(Wait(() =>
        {
            // An empty answer sends a new request: lEntries is set to null while it is in flight,
            // the callback replaces it, and the loop ends once the board returns exactly one
            // entry.
            if (lEntries != null && lEntries.Length == 0)
            {
                lEntries = null;
                LeaderboardHelper.GetFriendsLeaderboard(true, e => lEntries = e);
            }
            return lEntries != null && lEntries.Length == 1;
        }));
        Assert.True(lEntries[0].IsMe);
        Assert.Equal(lScore, lEntries[0].Score);
        NoException();
    }
}

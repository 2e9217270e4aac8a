// The connected Facebook paths: the sign-in stand-in signs in the account FACEBOOK_USER_ID names,
// and the other players are other clients of the same stand-in server.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

public partial class OnlineFeatureTests
{
    /// <summary>Names a new Facebook account for the sign-in stand-in.</summary>
    static string FacebookAccount()
    {
        // A new GUID in the "N" format (32 hex digits, no dashes) keeps every call's account apart
        // from the others. Setting the variable names it as the account this device signs in with,
        // until EngineTest's constructor clears it for the next test.
        string lId = Guid.NewGuid().ToString("N");
        Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", lId);
        return lId;
    }

    /// <summary>Another player on another device: signs in, connects the Facebook id, runs the
    /// scores given and saves the progress given; its identifier.</summary>
    string OtherPlayer(string lFacebookId, long[] lRunScores, string lProgress = "{}")
    {
        // The empty Identifier asks the server for a new identity. The reply is an array, and its
        // first element carries the SessionId used for the batch below and the NewIdentifier
        // returned at the end.
        JsonNode lSignIn = m_Server.Post(null, "{\"$classname\": \"EvneDor.Session.Simple.SimpleSignIn\", \"Identifier\": \"\"}")[0];
        // One batch under that session: a SubmitScore for each run score, in order, then the
        // Facebook connect, then the saved UserBase document. For scores {120, 300} that is four
        // commands. lProgress is spliced into the JSON as it is, so it must itself be a JSON
        // object.
        m_Server.Post((string)lSignIn["SessionId"], lRunScores.Select(s => "{\"$classname\": \"EvneDor.MiderelTrollRace2.LeaderboardOverride.SubmitScore\", \"LeaderboardKey\": \"Single\", \"Score\": " + s + "}")
            .Append("{\"$classname\": \"EvneDor.Facebook.SignIn.ConnectFacebook\", \"UserId\": \"" + lFacebookId + "\"}")
            .Append("{\"$classname\": \"EvneDor.CloudDocument.Core.SetDocument\", \"Name\": \"UserBase\", \"Timestamp\": -1, \"Content\": {\"Content\": " + lProgress + "}}").ToArray());
        // The identifier of this other player. The account-switch test compares it with the
        // device's anonymous identifier after switching.
        return (string)lSignIn["NewIdentifier"];
    }

    /// <summary>Connects from the settings as the player does, collecting the connect reward.</summary>
    static void ConnectFacebook()
    {
        // Settings is opened first so the callback runs from the screen the player uses, and so
        // the last wait can see that screen active again.
        SettingsScreen.Instance.ShowMenu();
        SettingsScreen.Instance.SettingsFacebookCallback(null);
        // The reward screen only opens after a connect that earns the reward, so waiting for it
        // also confirms the connect.
        Assert.True(Wait(() => FacebookReward.Instance.IsScreenActive));
        UICamera.Click(Button(FacebookReward.Instance, "Collect"));
        // Waits until settings shows and the Wait panel is hidden, so the caller carries on only
        // once the connect's waiting is over.
        Assert.True(Wait(() => SettingsScreen.Instance.IsScreenActive && !UI.Instance.GetPanel("Wait").gameObject.activeSelf));
    }

    /// <summary>Connects a player who has run a score of 200 and whose friend has run, and opens
    /// the friends leaderboard; the friend's row.</summary>
    Transform FriendsBoard(params long[] lFriendsRuns)
    {
        string lFriend = Guid.NewGuid().ToString("N");
        // The FacebookFriends.json data pairs this player's new account with the friend's id. It
        // is set before the friend plays and before Boot.
        Operators("FacebookFriends.json", "[[\"" + FacebookAccount() + "\", \"" + lFriend + "\"]]");
        // The friend plays before this game boots, so its scores are on the server when the board
        // loads.
        OtherPlayer(lFriend, lFriendsRuns);
        Boot();
        // The player's own score of 200 is sent before connecting. The callers compare the
        // friend's row against it.
        Send(new SubmitScore() { LeaderboardKey = "Single", Score = 200 });
        ConnectFacebook();

        MainMenuScreen.Instance.OpenFriendsLeaderboardCallback();
        // LBEntry_1 existing means the board holds at least two rows: the friend's and the
        // player's.
        Assert.True(Wait(() => GameObject.Find("LBEntry_1") != null));
        // Single fails the test unless exactly one tile shows the friend's id as its name, so a
        // duplicated row fails too.
        return FriendsLeaderboard.Instance.GetComponentsInChildren<RunCountLeaderboardTile>().Single(t => t.m_PlayerName.text == lFriend).transform;
    }

    static int GiftBadges()
    {
        // true includes inactive children, so the badge is read even while hidden. First throws if
        // no object is named Leaderboards.
        return MainMenuScreen.Instance.GetComponentsInChildren<BadgeComponent>(true).First(b => b.name == "Leaderboards").BadgeCount;
    }

    [Fact]
    public void FacebookConnectFromSettingsLinksTheAccountAndGivesItsRewardOnce()
    {
        // The connect reward is set to 5 gems, so the balance after connecting can be checked
        // exactly.
        Operators("GenericConfiguration.json", "{\"FacebookRewards\": [{\"quantity\": 5, \"rewardType\": \"kRewardGems\"}]}");
        string lMe = FacebookAccount();
        Boot();
        int lGems = Setting("Currency_Gems");

        ConnectFacebook();

        Assert.True(SettingsScreen.Instance.SignedInToFacebook);
        Assert.Equal(lGems + 5, Setting("Currency_Gems"));
        // The server's output must record the link for this account. Null lines are skipped.
        Assert.Contains(m_Server.Output, l => l != null && l.Contains("Facebook " + lMe + " linked"));

        // A second login with the account already linked: the callback reports true, no reward
        // screen opens and the gems stay at lGems + 5, so the reward is given once only.
        bool? lAgain = null;
        HugoFacebookMgr.Instance.BeginFacebookLogin(l => lAgain = l);
        Assert.True(Wait(() => lAgain != null));
        Assert.True(lAgain);
        Assert.False(FacebookReward.Instance.IsScreenActive);
        Assert.Equal(lGems + 5, Setting("Currency_Gems"));
        NoException();
    }

    [Fact]
    public void TheNextStartRestoresTheFacebookSessionAndTheFriendsBoardListsTheFriend()
    {
        string lFriend = Guid.NewGuid().ToString("N");
        string lMe = FacebookAccount();
        Operators("FacebookFriends.json", "[[\"" + lMe + "\", \"" + lFriend + "\"]]");
        OtherPlayer(lFriend, new long[] { 100 });
        Boot();
        ConnectFacebook();
        // With the variable cleared, the next start names no account. The login after Restart can
        // only come from the session saved before.
        Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", null);

        Restart();
        Boot();

        Assert.True(Wait(() => HugoFacebookMgr.Instance.IsLoggedIn()));
        // Two connect commands carry this account's id: one from the connect before Restart and
        // one from restoring the session on the next start.
        Assert.Equal(2, m_Server.Output.Count(l => l != null && l.Contains("ConnectFacebook\",\"UserId\":\"" + lMe)));
        MainMenuScreen.Instance.OpenFriendsLeaderboardCallback();
        Assert.True(Wait(() => Texts(FriendsLeaderboard.Instance).Contains(lFriend)));
        NoException();
    }

    [Fact]
    public void FriendsLeaderboardListsTheLinkedFriendsBestScoreWithThePlayersOwn()
    {
        // The friend runs 120 and 300. The row shows the best, 300, and a run count of 2. Since
        // 300 beats the player's 200, the friend's row is LBEntry_0 and the player's "Me" row is
        // LBEntry_1.
        Transform lRow = FriendsBoard(120, 300);

        Assert.Equal("LBEntry_0", lRow.name);
        Assert.Equal("300", lRow.Find("Score").GetComponent<UILabel>().text);
        Assert.Equal("2", lRow.Find("RunCount").GetComponent<UILabel>().text);
        Assert.Equal(new[] { "Me", "200" }, new[] { "Name", "Score" }.Select(l => GameObject.Find("LBEntry_1").transform.Find(l).GetComponent<UILabel>().text));
        NoException();
    }

    [Fact]
    public void FriendsLeaderboardPokesAFriend()
    {
        Transform lRow = FriendsBoard(100);

        UICamera.Click(lRow.Find("Poke").gameObject);

        // The poke must reach the server and come back as a VoidResponse before the button is
        // checked.
        Assert.True(Wait(() => m_Server.Output.Any(l => l != null && l.Contains("PokeFriend") && l.EndsWith("VoidResponse"))));
        Assert.False(lRow.Find("Poke").gameObject.activeSelf);
        Assert.DoesNotContain(Engine.Logs, l => l.Value.Contains("Could not poke friend"));
    }

    [Fact]
    public void FriendsLeaderboardCollectsAFriendsRaceCountForCoins()
    {
        // Two friend runs. Collecting must add 250 coins and bring the count to 0, both on the row
        // and in the counts read back from the server.
        Transform lRow = FriendsBoard(100, 50);
        int lCoins = Setting("Currency_Coins");

        UICamera.Click(lRow.Find("Collect").gameObject);

        Assert.True(Wait(() => Setting("Currency_Coins") == lCoins + 250));
        Assert.Equal("0", lRow.Find("RunCount").GetComponent<UILabel>().text);
        FriendRunCounter[] lCounters = null;
        LeaderboardHelper.GetFriendsRunCounts(c => lCounters = c);
        Assert.True(Wait(() => lCounters != null));
        Assert.Equal(0, lCounters[0].Count);
        NoException();
    }

    [Fact]
    public void GiftFromAFriendShowsOnTheMainMenuAndIsCollected()
    {
        string lFriend = Guid.NewGuid().ToString("N");
        // The gift's sender is the friend and its target is this player's new Facebook account.
        // FacebookAccount() both names the account and sets the variable, in the same expression.
        Operators("Bulletins.json", "[{\"$classname\": \"EvneDor.MiderelTrollRace2.Gifting.GiftBulletin\", \"Identifier\": \"Gift\", "
            + "\"Sender\": {\"NetworkUserId\": \"" + lFriend + "\"}, \"TargetNetworkUserId\": \"" + FacebookAccount() + "\"}]");
        // The sender gets a server account with no runs.
        OtherPlayer(lFriend, new long[0]);
        Boot();
        // Before connecting no badge counts, since the gift is addressed to the Facebook account
        // and not to the player.
        Assert.Equal(0, GiftBadges());

        ConnectFacebook();
        // The gift only arrives after connecting. The badge is checked once the main menu is back
        // on top.
        Assert.True(Wait(() => BulletinManager.Instance.giftList.Count == 1));
        SettingsScreen.Instance.HideMenu();
        Assert.True(Wait(() => MainMenuScreen.Instance.IsScreenActive && GiftBadges() == 1));
        MainMenuScreen.Instance.OpenFriendsLeaderboardCallback();
        Assert.True(Wait(() => Texts(FriendsLeaderboard.Instance).Contains(lFriend + " sent you a Gift")));
        // Clicking the entry collects the gift: the list empties and the badge falls back to 0.
        UICamera.Click(GameObject.Find("GiftEntry_0"));

        Assert.Empty(BulletinManager.Instance.giftList);
        Assert.Equal(0, GiftBadges());
        NoException();
    }

    [Fact]
    public void FacebookDisconnectFromSettingsUnlinksTheAccount()
    {
        string lMe = FacebookAccount();
        Boot();
        ConnectFacebook();

        SettingsScreen.Instance.SettingsFacebookCallback(null);

        Assert.True(Wait(() => !HugoFacebookMgr.Instance.IsLoggedIn()));
        // Disconnecting stores "none" as the current id and keeps the unlinked account as the
        // previous one.
        Assert.Equal("none", PlayerPrefs.GetString("FacebookUserId"));
        Assert.Equal(lMe, PlayerPrefs.GetString("PreviousFacebookUserId"));
        Assert.True(Wait(() => m_Server.Output.Any(l => l != null && l.Contains("Facebook " + lMe + " unlinked"))));
        NoException();
    }

    [Fact]
    public void ConnectingAnAccountLinkedElsewhereAfterAnotherAsksAndSwitchesToItsPlayer()
    {
        string lOther = FacebookAccount();
        // The account is already linked to another player, whose saved progress holds 1234 coins
        // and the connect reward marked as received.
        string lOwner = OtherPlayer(lOther, new long[0], "{\"Currency_Coins\": 1234, \"Facebook.RewardReceived\": true}");
        // This device was connected to another account before.
        PlayerPrefs.SetString("PreviousFacebookUserId", Guid.NewGuid().ToString("N"));
        Boot();

        // Because the account belongs to another player and this device had a different previous
        // account, connecting asks the player first instead of linking.
        SettingsScreen.Instance.SettingsFacebookCallback(null);
        Assert.True(Wait(() => Message.Instance.IsScreenActive));
        Assert.Contains("Facebook account change", Texts(Message.Instance));
        UICamera.Click(Button(Message.Instance, "m_YesButton"));

        // Answering yes loads the other player's progress and returns to the main menu. The device
        // then takes that player's identifier.
        Assert.True(Wait(() => Setting("Currency_Coins") == 1234 && Game.state == GameController.State.MainMenu));
        Assert.Equal(lOwner, EvneDor.AnonymousIdentifierManager.AnonymousIdentifier);
        Assert.True(HugoFacebookMgr.Instance.IsLoggedIn());
        NoException();
    }
}

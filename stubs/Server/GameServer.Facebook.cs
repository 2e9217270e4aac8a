// Stand-in for the game's server, its Facebook part: ConnectFacebook links the session's player to
// the Facebook id it names (any token is taken), unless another player holds that id, whose
// identifier the answer then gives; DisconnectFacebook unlinks. A player's friends are the linked
// players whose Facebook ids FOLDER/FacebookFriends.json pairs with the player's own (a list of
// pairs of ids). The friends' board holds their best scores, their race counts are the runs the
// server has seen from them since the player last collected, and pokes and collections are taken
// for friends only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

public partial class GameServer
{
    const string kFacebook = "EvneDor.Facebook.SignIn.";

    /// <summary>The player that each Facebook id is linked to.</summary>
    readonly Dictionary<string, string> m_FacebookLinks = new Dictionary<string, string>();
    readonly Dictionary<string, int> m_Runs = new Dictionary<string, int>();
    /// <summary>The friend's runs that the player had collected, by "player/friend".</summary>
    readonly Dictionary<string, int> m_CollectedRuns = new Dictionary<string, int>();

    JsonObject ConnectFacebook(JsonObject lRequest, Session lSession)
    {
        string lFacebookId = (string)lRequest["UserId"];
        if (string.IsNullOrEmpty(lFacebookId))
        {
            return Error(kFacebook + "FacebookRequiresLogin", "Not signed in to Facebook");
        }
        string lOwner;
        if (m_FacebookLinks.TryGetValue(lFacebookId, out lOwner) && lOwner != lSession.Identity)
        {
            Console.WriteLine("[Server] Facebook " + lFacebookId + " belongs to another player: " + lOwner);
        }
        else if (lOwner == null)
        {
            Unlink(lSession.Identity);
            m_FacebookLinks[lFacebookId] = lOwner = lSession.Identity;
            Console.WriteLine("[Server] Facebook " + lFacebookId + " linked to " + lOwner);
        }
        return Answer(kFacebook + "ConnectFacebookResponse", "NewAccessToken", Guid.NewGuid().ToString("N"), "DisplayName", lFacebookId, "ExistingIdentifier", lOwner);
    }

    JsonObject DisconnectFacebook(JsonObject lRequest, Session lSession)
    {
        return Unlink(lSession.Identity) ? Answer("EvneDor.VoidResponse") : Error(kFacebook + "FacebookRequiresLogin", "Not connected to Facebook");
    }

    bool Unlink(string lIdentity)
    {
        string lFacebookId = FacebookId(lIdentity);
        if (lFacebookId != null)
        {
            m_FacebookLinks.Remove(lFacebookId);
            Console.WriteLine("[Server] Facebook " + lFacebookId + " unlinked from " + lIdentity);
        }
        return lFacebookId != null;
    }

    /// <summary>The Facebook id the player is linked to, or null.</summary>
    string FacebookId(string lIdentity)
    {
        return m_FacebookLinks.Where(l => l.Value == lIdentity).Select(l => l.Key).FirstOrDefault();
    }

    /// <summary>The user a Facebook id stands for: the player linked to it, named by the id.</summary>
    JsonObject SocialUser(string lFacebookId)
    {
        string lIdentity;
        m_FacebookLinks.TryGetValue(lFacebookId, out lIdentity);
        return Answer("EvneDor.UserAccount.Common.BasicSocialUserInformation", "Identifier", lIdentity, "DisplayName", lFacebookId,
            "NetworkUserId", lFacebookId, "Network", "Facebook");
    }

    /// <summary>The Facebook ids of the player's friends who are linked to a player.</summary>
    List<string> Friends(string lIdentity)
    {
        string lFacebookId = FacebookId(lIdentity);
        List<string> lFriends = new List<string>();
        JsonNode lPairs = DataFile("FacebookFriends.json");
        foreach (JsonNode lPair in lFacebookId == null || lPairs == null ? new JsonArray() : lPairs.AsArray())
        {
            string lFirst = (string)lPair[0], lSecond = (string)lPair[1];
            string lFriend = lFirst == lFacebookId ? lSecond : lSecond == lFacebookId ? lFirst : null;
            if (lFriend != null && m_FacebookLinks.ContainsKey(lFriend) && !lFriends.Contains(lFriend))
            {
                lFriends.Add(lFriend);
            }
        }
        return lFriends;
    }

    int Runs(string lIdentity)
    {
        int lRuns;
        m_Runs.TryGetValue(lIdentity, out lRuns);
        return lRuns;
    }

    int RaceCount(string lIdentity, string lFriend)
    {
        int lCollected;
        m_CollectedRuns.TryGetValue(lIdentity + "/" + lFriend, out lCollected);
        return Runs(lFriend) - lCollected;
    }

    /// <summary>The friends' best scores on the board, and the player's own when asked for.</summary>
    JsonObject FriendsLeaderboard(JsonObject lRequest, Session lSession)
    {
        JsonArray lEntries = new JsonArray();
        string lKey = (string)lRequest["LeaderboardKey"];
        long lBest;
        foreach (string lFriend in Friends(lSession.Identity))
        {
            if (m_BestScores.TryGetValue(m_FacebookLinks[lFriend] + "/" + lKey, out lBest))
            {
                lEntries.Add(Answer("EvneDor.Leaderboards.Standard.LeaderboardEntry", "User", SocialUser(lFriend), "Score", lBest, "IsMe", false));
            }
        }
        if (((bool?)lRequest["IncludeMe"] ?? false) && m_BestScores.TryGetValue(lSession.Identity + "/" + lKey, out lBest))
        {
            lEntries.Add(Answer("EvneDor.Leaderboards.Standard.LeaderboardEntry",
                "User", Answer("EvneDor.UserAccount.Common.BasicSocialUserInformation", "Identifier", lSession.Identity),
                "Score", lBest, "IsMe", true));
        }
        return Answer("EvneDor.Leaderboards.Standard.GetLeaderboardResponse", "Entries", lEntries);
    }

    JsonObject FriendRaceCounts(JsonObject lRequest, Session lSession)
    {
        JsonArray lCounters = new JsonArray();
        foreach (string lFriend in Friends(lSession.Identity))
        {
            lCounters.Add(Answer(kLeaderboards + "FriendRunCounter", "User", SocialUser(lFriend), "Count", RaceCount(lSession.Identity, m_FacebookLinks[lFriend])));
        }
        return Answer(kLeaderboards + "GetFriendRaceCountsResponse", "Counters", lCounters);
    }

    /// <summary>Pokes and collections are taken for the player's friends (by identifier) only;
    /// lEach, when given, is done for each of them.</summary>
    JsonObject WithFriends(Session lSession, JsonArray lIdentifiers, Action<string> lEach)
    {
        List<string> lFriends = Friends(lSession.Identity).Select(f => m_FacebookLinks[f]).ToList();
        foreach (JsonNode lIdentifier in lIdentifiers)
        {
            if (!lFriends.Contains((string)lIdentifier))
            {
                return Error("EvneDor.SelnoRelError", "Not a friend: " + (string)lIdentifier);
            }
        }
        foreach (JsonNode lIdentifier in lIdentifiers)
        {
            lEach?.Invoke((string)lIdentifier);
        }
        return Answer("EvneDor.VoidResponse");
    }
}

// Stand-in for the game's server: answers each request of a batch in order with an object tagged
// with its $classname, and keeps in memory what it is sent (players and their sessions, cloud
// documents, analytics sessions and events). What the game's operators set is read from the data
// folder as each request comes (the generic configuration, static data, the store catalogue, the
// required client version per platform, the ad priority lists, bulletins and challenges). Requests
// on a player's own data need a live session and get a SessionAuthenticationError without one; the
// rest are open, but a session that is sent and has expired gets that error too (sign-in and
// analytics aside, which carry their own). Each request is logged with the class of its answer.
// The Facebook requests, friends and gifts are in GameServer.Facebook.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

public partial class GameServer
{
    class Session
    {
        public string Identity;
        public DateTime Expires;
    }

    class Document
    {
        public long Timestamp;
        public int DataStructureVersion;
        public JsonObject Content;
    }

    delegate JsonObject Handler(JsonObject lRequest, Session lSession);

    const string kCloud = "EvneDor.CloudDocument.Core.";
    const string kLeaderboards = "EvneDor.MiderelTrollRace2.LeaderboardOverride.";

    readonly object m_Lock = new object();
    readonly int m_Port;
    readonly long m_StartTime;
    long m_LastTimestamp;
    readonly Dictionary<string, Session> m_Sessions = new Dictionary<string, Session>();
    readonly HashSet<string> m_Identities = new HashSet<string>();
    readonly Dictionary<string, Document> m_Documents = new Dictionary<string, Document>();
    readonly Dictionary<string, long> m_BestScores = new Dictionary<string, long>();
    readonly Dictionary<string, JsonObject> m_Locales = new Dictionary<string, JsonObject>();
    readonly Dictionary<string, List<JsonObject>> m_AnalyticsSessions = new Dictionary<string, List<JsonObject>>();
    readonly Dictionary<string, Handler> m_OpenHandlers = new Dictionary<string, Handler>();
    readonly Dictionary<string, Handler> m_PlayerHandlers = new Dictionary<string, Handler>();

    public TimeSpan SessionLifetime = TimeSpan.FromHours(1);
    public string DataFolder;

    public GameServer(int lPort)
    {
        m_Port = lPort;
        m_StartTime = Now();

        m_OpenHandlers["EvneDor.Session.Simple.SimpleSignIn"] = SignIn;
        m_OpenHandlers["EvneDor.Ribbit.LoadBalancing.GetServerList"] = (r, s) => Answer("EvneDor.Ribbit.LoadBalancing.GetServerListResponse",
            "serverList", new JsonArray("127.0.0.1:" + m_Port), "dateTime", Now());
        m_OpenHandlers["EvneDor.GenericConfiguration.Core.GetGenericConfiguration"] = (r, s) => GenericConfiguration();
        m_OpenHandlers["EvneDor.StaticDataAPI.Core.GetStaticDataTimeStampRequest"] = (r, s) => StaticData(r, false);
        m_OpenHandlers["EvneDor.StaticDataAPI.Core.GetStaticDataRequest"] = (r, s) => StaticData(r, true);
        m_OpenHandlers["EvneDor.Store.Cache.GetStoreDataVersion"] = (r, s) => Answer("EvneDor.Store.Cache.GetStoreDataVersionResponse",
            "RevisionNumber", File.Exists(StoreFile) ? 1 : 0, "CriticalVersion", 0);
        m_OpenHandlers["EvneDor.Store.Core.GetStoreFronts"] = (r, s) => Answer("EvneDor.Store.Core.GetStoreFrontsResponse",
            "StoreFronts", File.Exists(StoreFile) ? JsonNode.Parse(File.ReadAllText(StoreFile)) : new JsonArray());
        m_OpenHandlers["EvneDor.AdPriority.AdPriority.GetAdPriority"] = AdPriority;
        m_OpenHandlers["EvneDor.Analytics.Events.SessionStartRequest"] = AnalyticsStart;
        m_OpenHandlers["EvneDor.Analytics.Events.EventLog"] = AnalyticsEvent;
        m_OpenHandlers["EvneDor.Analytics.Events.SessionEndRequest"] = AnalyticsEvent;

        m_PlayerHandlers[kCloud + "GetTimestamp"] = (r, s) => WithDocument(r, s, d => Answer(kCloud + "TimestampResponse", "Timestamp", d.Timestamp));
        m_PlayerHandlers[kCloud + "GetDocument"] = (r, s) => WithDocument(r, s, d => Answer(kCloud + "GetDocumentResponse", "Document", DocumentObject(r, d)));
        m_PlayerHandlers[kCloud + "SetDocument"] = SetDocument;
        m_PlayerHandlers[kCloud + "SetPartialDocument"] = SetDocument;
        m_PlayerHandlers["EvneDor.Bulletin.Core.GetActiveBulletins"] = (r, s) => Answer("EvneDor.Bulletin.Core.GetActiveBulletinsResponse", "Bulletins", Bulletins(s));
        m_PlayerHandlers["EvneDor.Bulletin.Core.GetDebugBulletins"] = m_PlayerHandlers["EvneDor.Bulletin.Core.GetActiveBulletins"];
        m_PlayerHandlers["EvneDor.Facebook.SignIn.ConnectFacebook"] = ConnectFacebook;
        m_PlayerHandlers["EvneDor.Facebook.SignIn.DisconnectFacebook"] = DisconnectFacebook;
        m_PlayerHandlers[kLeaderboards + "SubmitScore"] = SubmitScore;
        m_PlayerHandlers[kLeaderboards + "GetFriendsLeaderboard"] = FriendsLeaderboard;
        m_PlayerHandlers[kLeaderboards + "GetFriendRaceCounts"] = FriendRaceCounts;
        m_PlayerHandlers["EvneDor.MiderelTrollRace2.FriendInteraction.PokeFriend"] = (r, s) => WithFriends(s, new JsonArray((string)r["FriendIdentifier"]), null);
        m_PlayerHandlers["EvneDor.MiderelTrollRace2.FriendInteraction.CollectFriendRaceCount"] = (r, s) => WithFriends(s, r["Identifiers"].AsArray(), f => m_CollectedRuns[s.Identity + "/" + f] = Runs(f));
        m_PlayerHandlers["EvneDor.MiderelTrollRace2.Challenge.EventChallengeRequest"] = (r, s) => Answer("EvneDor.MiderelTrollRace2.Challenge.ChallengeResponse", "m_Challenges", Challenges());
        m_PlayerHandlers["EvneDor.Localisation.Core.RegisterUserLocale"] = (r, s) =>
        {
            m_Locales[s.Identity] = r;
            return Answer("EvneDor.VoidResponse");
        };
    }

    string StoreFile
    {
        get { return Path.Combine(DataFolder ?? "", "StoreFronts.json"); }
    }

    static long Now()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    /// <summary>A timestamp later than every one given before.</summary>
    long NextTimestamp()
    {
        m_LastTimestamp = Math.Max(Now(), m_LastTimestamp + 1);
        return m_LastTimestamp;
    }

    /// <summary>The operator's file FOLDER/name, or null when there is none.</summary>
    JsonNode DataFile(string lName)
    {
        string lFile = Path.Combine(DataFolder ?? "", lName);
        return File.Exists(lFile) ? JsonNode.Parse(File.ReadAllText(lFile)) : null;
    }

    /// <summary>The version the platform's clients need (FOLDER/RequiredClientVersion.json), "0" when none is set.</summary>
    public string RequiredClientVersion(string lPlatform)
    {
        JsonNode lVersions = DataFile("RequiredClientVersion.json");
        return (lVersions == null ? null : (string)lVersions[lPlatform ?? ""]) ?? "0";
    }

    static bool IsOlder(string lVersion, string lRequired)
    {
        string[] lParts = (lVersion ?? "0").Split('.');
        string[] lRequiredParts = lRequired.Split('.');
        for (int i = 0; i < Math.Max(lParts.Length, lRequiredParts.Length); i++)
        {
            int lPart, lRequiredPart;
            int.TryParse(i < lParts.Length ? lParts[i] : "0", out lPart);
            int.TryParse(i < lRequiredParts.Length ? lRequiredParts[i] : "0", out lRequiredPart);
            if (lPart != lRequiredPart)
            {
                return lPart < lRequiredPart;
            }
        }
        return false;
    }

    /// <summary>
    /// Answers a batch; a client older than its platform's required version gets an
    /// IncompatibleClientError for its cloud document requests.
    /// </summary>
    public string Batch(string lBody, string lSessionId, string lClientVersion = null, string lClientPlatform = null)
    {
        JsonArray lAnswers = new JsonArray();
        lock (m_Lock)
        {
            Session lSession;
            if (lSessionId == null || !m_Sessions.TryGetValue(lSessionId, out lSession) || lSession.Expires < DateTime.UtcNow)
            {
                lSession = null;
            }
            bool lSessionExpired = lSessionId != null && lSession == null;
            foreach (JsonNode lNode in JsonNode.Parse(lBody)["r"].AsArray())
            {
                JsonObject lRequest = lNode.AsObject();
                string lClassname = (string)lRequest["$classname"];
                Handler lHandler;
                bool lOwnSession = lClassname == "EvneDor.Session.Simple.SimpleSignIn" || lClassname.StartsWith("EvneDor.Analytics.");
                if (m_OpenHandlers.TryGetValue(lClassname, out lHandler))
                {
                    lAnswers.Add(lSessionExpired && !lOwnSession ? Error("EvneDor.SessionAuthenticationError", "Session expired") : lHandler(lRequest, lSession));
                }
                else if (m_PlayerHandlers.TryGetValue(lClassname, out lHandler))
                {
                    lAnswers.Add(lSession == null ? Error("EvneDor.SessionAuthenticationError", "No valid session")
                        : lClassname.StartsWith(kCloud) && IsOlder(lClientVersion, RequiredClientVersion(lClientPlatform))
                        ? Error(kCloud + "IncompatibleClientError", "The client is older than its platform requires")
                        : lHandler(lRequest, lSession));
                }
                else
                {
                    lAnswers.Add(Error("EvneDor.SelnoRelError", "Unknown request: " + lClassname));
                }
                string lText = lRequest.ToJsonString();
                Console.WriteLine("[Server] " + (lText.Length > 200 ? lText.Substring(0, 200) + "..." : lText) + " -> " + (string)lAnswers[lAnswers.Count - 1]["$classname"]);
            }
        }
        return new JsonObject { ["r"] = lAnswers }.ToJsonString();
    }

    static JsonObject Answer(string lClassname, params object[] lFields)
    {
        JsonObject lAnswer = new JsonObject { ["$classname"] = lClassname };
        for (int i = 0; i < lFields.Length; i += 2)
        {
            lAnswer[(string)lFields[i]] = lFields[i + 1] as JsonNode ?? JsonValue.Create(lFields[i + 1]);
        }
        return lAnswer;
    }

    static JsonObject Error(string lClassname, string lMessage, JsonObject lDocument = null)
    {
        JsonObject lError = Answer(lClassname, "message", lMessage);
        if (lDocument != null)
        {
            lError["Document"] = lDocument;
        }
        return lError;
    }

    JsonObject SignIn(JsonObject lRequest, Session lOld)
    {
        string lIdentity = (string)lRequest["Identifier"];
        bool lFirstUse = (bool?)lRequest["IsFirstUseOfIdentifier"] ?? false;
        string lNewIdentity = null;
        if (string.IsNullOrEmpty(lIdentity) || (lFirstUse && m_Identities.Contains(lIdentity)))
        {
            lIdentity = lNewIdentity = Guid.NewGuid().ToString("N");
        }
        m_Identities.Add(lIdentity);
        string lSessionId = Guid.NewGuid().ToString("N");
        m_Sessions[lSessionId] = new Session { Identity = lIdentity, Expires = DateTime.UtcNow + SessionLifetime };
        return Answer("EvneDor.Session.Simple.SimpleSignInResponse", "SessionId", lSessionId, "SessionHandler", "Simple", "NewIdentifier", lNewIdentity);
    }

    JsonObject StaticData(JsonObject lRequest, bool lWithData)
    {
        string lName = (string)lRequest["DocumentName"];
        string lFile = Path.Combine(DataFolder ?? "", "StaticData", lName + ".json");
        if (!File.Exists(lFile))
        {
            return Error("EvneDor.SelnoRelError", "No static data document: " + lName);
        }
        long lTimestamp = new DateTimeOffset(File.GetLastWriteTimeUtc(lFile)).ToUnixTimeMilliseconds();
        if (!lWithData)
        {
            return Answer("EvneDor.StaticDataAPI.Core.GetStaticDataTimeStampResponse", "TimeStamp", lTimestamp, "VariationName", "Default");
        }
        return Answer("EvneDor.StaticDataAPI.Core.GetStaticDataResponse", "TimeStamp", lTimestamp, "VariationName", "Default",
            "Data", JsonNode.Parse(File.ReadAllText(lFile)));
    }

    /// <summary>The operator's configuration (FOLDER/GenericConfiguration.json), stamped with when it last changed.</summary>
    JsonObject GenericConfiguration()
    {
        string lFile = Path.Combine(DataFolder ?? "", "GenericConfiguration.json");
        JsonObject lElements = new JsonObject { ["$timestamp"] = m_StartTime };
        if (File.Exists(lFile))
        {
            lElements = JsonNode.Parse(File.ReadAllText(lFile)).AsObject();
            lElements["$timestamp"] = new DateTimeOffset(File.GetLastWriteTimeUtc(lFile)).ToUnixTimeMilliseconds();
        }
        return Answer("EvneDor.GenericConfiguration.Core.GetGenericConfigurationResponse", "Elements", lElements);
    }

    /// <summary>The operator's ad priority list for the request's platform (FOLDER/AdPriority.json).</summary>
    JsonObject AdPriority(JsonObject lRequest, Session lSession)
    {
        JsonNode lLists = DataFile("AdPriority.json");
        string lPlatform = (string)lRequest["Platform"] ?? "";
        if (lLists == null || lLists[lPlatform] == null)
        {
            return Error("EvneDor.SelnoRelError", "No ad priority list for platform: " + lPlatform);
        }
        JsonObject lAnswer = lLists[lPlatform].DeepClone().AsObject();
        lAnswer["$classname"] = "EvneDor.AdPriority.AdPriority.GetAdPriorityResponse";
        return lAnswer;
    }

    static bool IsActive(JsonNode lNode, string lStart, string lEnd)
    {
        long lNow = Now();
        long lEndTime = (long?)lNode[lEnd] ?? 0;
        return ((long?)lNode[lStart] ?? 0) <= lNow && (lEndTime == 0 || lEndTime > lNow);
    }

    /// <summary>
    /// The operator's bulletins (FOLDER/Bulletins.json) active now and meant for this player:
    /// those that name no player or name this one, by identifier or by Facebook id
    /// (TargetNetworkUserId); a gift's sender named by Facebook id is the friend linked to it.
    /// </summary>
    JsonArray Bulletins(Session lSession)
    {
        JsonArray lBulletins = ActiveEntries("Bulletins.json", "StartTimestamp", "EndTimestamp",
            b => (string.IsNullOrEmpty((string)b["TargetUserIdentifier"]) || (string)b["TargetUserIdentifier"] == lSession.Identity)
                && (string.IsNullOrEmpty((string)b["TargetNetworkUserId"]) || (string)b["TargetNetworkUserId"] == FacebookId(lSession.Identity)));
        foreach (JsonNode lBulletin in lBulletins)
        {
            string lSender = lBulletin["Sender"] == null ? null : (string)lBulletin["Sender"]["NetworkUserId"];
            if (!string.IsNullOrEmpty(lSender))
            {
                lBulletin["Sender"] = SocialUser(lSender);
            }
        }
        return lBulletins;
    }

    /// <summary>The operator's daily and event challenges (FOLDER/Challenges.json) that have not ended.</summary>
    JsonArray Challenges()
    {
        return ActiveEntries("Challenges.json", "m_StartTime", "m_EndTime", c => true);
    }

    /// <summary>The entries of the operator's list FOLDER/name that are active now and pass the filter.</summary>
    JsonArray ActiveEntries(string lName, string lStart, string lEnd, Func<JsonNode, bool> lFilter)
    {
        JsonArray lEntries = new JsonArray();
        JsonNode lAll = DataFile(lName);
        foreach (JsonNode lEntry in lAll == null ? new JsonArray() : lAll.AsArray())
        {
            if (IsActive(lEntry, lStart, lEnd) && lFilter(lEntry))
            {
                lEntries.Add(lEntry.DeepClone());
            }
        }
        return lEntries;
    }

    JsonObject AnalyticsStart(JsonObject lRequest, Session lSession)
    {
        string lId = Guid.NewGuid().ToString("N");
        m_AnalyticsSessions[lId] = new List<JsonObject> { lRequest };
        return Answer("EvneDor.Analytics.Events.SessionIdResponse", "SessionId", lId);
    }

    JsonObject AnalyticsEvent(JsonObject lRequest, Session lSession)
    {
        List<JsonObject> lEvents;
        if (!m_AnalyticsSessions.TryGetValue((string)lRequest["SessionId"] ?? "", out lEvents))
        {
            return Error("EvneDor.SelnoRelError", "Unknown analytics session");
        }
        lEvents.Add(lRequest);
        return Answer("EvneDor.VoidResponse");
    }

    /// <summary>Keeps the player's best score on each leaderboard, and counts the runs (the
    /// single-run leaderboard's submissions).</summary>
    JsonObject SubmitScore(JsonObject lRequest, Session lSession)
    {
        if ((string)lRequest["LeaderboardKey"] == "Single")
        {
            m_Runs[lSession.Identity] = Runs(lSession.Identity) + 1;
        }
        string lKey = lSession.Identity + "/" + (string)lRequest["LeaderboardKey"];
        long lScore = (long?)lRequest["Score"] ?? 0;
        long lBest;
        if (!m_BestScores.TryGetValue(lKey, out lBest) || lScore > lBest)
        {
            m_BestScores[lKey] = lScore;
        }
        return Answer("EvneDor.VoidResponse");
    }

    static string DocumentKey(JsonObject lRequest, Session lSession)
    {
        return lSession.Identity + "/" + (string)lRequest["Name"];
    }

    static JsonObject DocumentObject(JsonObject lRequest, Document lDocument)
    {
        return Answer(kCloud + "CloudDocument", "Name", (string)lRequest["Name"], "Timestamp", lDocument.Timestamp, "Content", lDocument.Content.DeepClone());
    }

    /// <summary>Answers from the player's stored document, or with the error that stops it.</summary>
    JsonObject WithDocument(JsonObject lRequest, Session lSession, Func<Document, JsonObject> lAnswer)
    {
        Document lDocument;
        if (!m_Documents.TryGetValue(DocumentKey(lRequest, lSession), out lDocument))
        {
            return Error(kCloud + "NoSuchDocumentError", "No such document: " + (string)lRequest["Name"]);
        }
        if (((int?)lRequest["DataStructureVersion"] ?? 0) < lDocument.DataStructureVersion)
        {
            return Error(kCloud + "IncompatibleClientError", "The document was saved by a newer client");
        }
        return lAnswer(lDocument);
    }

    /// <summary>
    /// Stores a whole document (SetDocument's Content is the document) or some of its keys
    /// (SetPartialDocument's InnerKey and Content); a timestamp older than the stored one is stale
    /// and gets the conflict with the stored document.
    /// </summary>
    JsonObject SetDocument(JsonObject lRequest, Session lSession)
    {
        string lKey = DocumentKey(lRequest, lSession);
        bool lPartial = (string)lRequest["$classname"] == kCloud + "SetPartialDocument";
        Document lDocument;
        if (!m_Documents.TryGetValue(lKey, out lDocument))
        {
            if (lPartial)
            {
                return Error(kCloud + "NoSuchDocumentError", "No such document: " + (string)lRequest["Name"]);
            }
            lDocument = new Document { Content = new JsonObject() };
        }
        else if ((long?)lRequest["Timestamp"] < lDocument.Timestamp)
        {
            return Error(kCloud + "TimestampMismatchConflictError", "The document has changed since that timestamp", DocumentObject(lRequest, lDocument));
        }
        if (lPartial)
        {
            JsonArray lInnerKeys = lRequest["InnerKey"].AsArray();
            JsonArray lValues = lRequest["Content"].AsArray();
            for (int i = 0; i < lInnerKeys.Count; i++)
            {
                lDocument.Content[(string)lInnerKeys[i]] = lValues[i] == null ? null : lValues[i].DeepClone();
            }
        }
        else
        {
            JsonNode lContent = lRequest["Content"]["Content"];
            lDocument.Content = lContent == null ? new JsonObject() : lContent.DeepClone().AsObject();
        }
        lDocument.DataStructureVersion = (int?)lRequest["DataStructureVersion"] ?? 0;
        lDocument.Timestamp = NextTimestamp();
        m_Documents[lKey] = lDocument;
        return Answer(kCloud + "TimestampResponse", "Timestamp", lDocument.Timestamp);
    }
}

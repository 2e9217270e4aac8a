using System;
using System.Collections.Generic;
using System.IO;
using EvneDor;
using EvneDor.Analytics.Manager;
using EvneDor.CloudDocument.Core;
using CloudDocumentManager = EvneDor.CloudDocument.CloudDocumentManager.CloudDocumentManager;
using EvneDor.GenericConfiguration.Core;
using EvneDor.StaticDataAPI.Core;
using EvneDor.StaticDataAPI.SelnoRelStaticDataCache;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

public class ServerClientTests : EngineTest, IClassFixture<ServerProcess>
{
    /// <summary>
    /// Kept for its DataFolder and Port, used by the static-data and analytics tests.
    /// </summary>
    readonly ServerProcess m_Server;

    public ServerClientTests(ServerProcess lServer)
    {
        m_Server = lServer;
        lServer.PointClientHere();
    }

    static T Send<T>(BasicSelnoRelter lClient, T lRequest, bool lNetworkErrorAsError = true) where T : FuzzNetRequest
    {
        bool lDone = false;
        // The callback only flags completion; the caller reads the request's response and error
        // fields afterwards.
        lRequest.fuzznetRequestCompleteCallback = r => lDone = true;
        // Unless told otherwise, a network failure is reported as an error on the request.
        lClient.Send(lRequest, new BasicSelnoRelter.Options() { networkErrorAsSelnoRelError = lNetworkErrorAsError });
        Assert.True(Wait(() => lDone));
        return lRequest;
    }

    [Fact]
    public void TypedRequestGetsItsTypedResponseAndTheVersionCheckRuns()
    {
        AuthenticatedSelnoRelter lClient = SelnoRelterManager.Instance.GetSelnoRelter();

        GetGenericConfiguration lRequest = Send(lClient, new GetGenericConfiguration());

        Assert.Null(lRequest.fuzznetError);
        Assert.IsType<long>(((GetGenericConfigurationResponse)lRequest.fuzznetResponse).Elements["$timestamp"]);
        // The version check has run once RequiredClientVersion reads "0".
        Assert.Equal("0", lClient.RequiredClientVersion);
    }

    [Fact]
    public void ErrorAnswerSetsTheErrorAndANetworkFailureIsReportedAsTheOptionsSay()
    {
        AuthenticatedSelnoRelter lClient = SelnoRelterManager.Instance.GetSelnoRelter();

        GetStaticDataRequest lUnknown = Send(lClient, new GetStaticDataRequest() { DocumentName = "Nothing" });
        Assert.Null(lUnknown.fuzznetResponse);
        Assert.Contains("Nothing", lUnknown.fuzznetError.message);

        // Nothing listens on port 1, so every send from here fails at the network level.
        lClient.endPointUrls = new List<string> { "127.0.0.1:1" };
        Assert.IsType<SelnorelNetworkAccessError>(Send(lClient, new GetGenericConfiguration()).fuzznetError);

        bool lCalled = false;
        GetGenericConfiguration lSilent = new GetGenericConfiguration() { fuzznetRequestCompleteCallback = r => lCalled = true };
        // With default options the network failure is logged as an uncaught error and the callback
        // is never run.
        lClient.Send(lSilent, new BasicSelnoRelter.Options());
        Assert.True(Wait(() => Array.Exists(Errors, e => e.Contains("Uncaught WWW Error"))));
        Assert.False(lCalled);
    }

    [Fact]
    public void MessagesRoundTripThroughTheObjectCreator()
    {
        var lDocument = new CloudDocument() { Name = "Save", Timestamp = 42, Content = new Dictionary<string, object> { { "Coins", 7L } } };
        var lChallenge = new EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeBasic() { m_ChallengeID = 3, m_GoalType = "Coins" };

        foreach (SelnoRelObject lObject in new SelnoRelObject[] { lDocument, lChallenge })
        {
            var lJson = (Dictionary<string, object>)EvneDor.MiniJSON.Json.Deserialize(lObject.Serialise());
            // The copy is built from the "$classname" field alone and then filled from the same
            // dictionary, so identical serialisations show a full round trip.
            var lCopy = (SelnoRelObject)SelnoRelObjectCreator.CreateObject((string)lJson["$classname"]);
            lCopy.Deserialise(lJson);
            Assert.Equal(lObject.Serialise(), lCopy.Serialise());
        }
        Assert.Null(SelnoRelObjectCreator.CreateObject("EvneDor.Unknown"));
    }

    [Fact]
    public void HeartbeatSynchronisesServerTime()
    {
        // The local clock is set an hour ahead of the server's; an hour is 3,600,000 ms, hence a
        // delta above 3,000,000.
        FuzzNetTime.SynchroniseWithServerTime(FuzzNetTime.DateTimeToEpoch(DateTime.UtcNow.AddHours(1), true));
        Assert.True(FuzzNetTime.ServerDeltaMillis > 3000000);

        AuthenticatedSelnoRelter lClient = SelnoRelterManager.Instance.GetSelnoRelter();

        // Getting the client starts its heartbeat, which must bring the delta back under a minute.
        Assert.True(Wait(() => Math.Abs(FuzzNetTime.ServerDeltaMillis) < 60000));
        Assert.True(Math.Abs((FuzzNetTime.UtcNow - DateTime.UtcNow).TotalSeconds) < 60);
    }

    [Fact]
    public void CloudDocumentIsSetAndReadBackAndAStaleChangeConflicts()
    {
        // A unique name keeps each run's document apart on the server.
        string lName = "Save" + Guid.NewGuid().ToString("N");
        AuthenticatedSelnoRelter lClient = SelnoRelterManager.Instance.GetSelnoRelter();
        CloudDocumentManager lLocal = Synchronised(new CloudDocumentManager(lName, 1, lClient), m => m.Set("Coins", 5L));

        // Deleting the saved copy makes lFresh start with nothing local, so the coins it reads can
        // only come from the server.
        PlayerPrefs.DeleteKey("CloudDocument_" + lName);
        long lCoins;
        CloudDocumentManager lFresh = new CloudDocumentManager(lName, 1, lClient);
        lFresh.OnConflictOccurred += (local, remote, accept) => accept(remote);
        Synchronised(lFresh, null);
        Assert.True(lFresh.TryGet("Coins", out lCoins));
        Assert.Equal(5L, lCoins);

        Synchronised(lFresh, m => m.Set("Coins", 9L));
        CloudDocument lRemote = null;
        // lLocal still holds the older timestamp, so its next sync conflicts and hands over the
        // server's copy holding 9.
        lLocal.OnConflictOccurred += (local, remote, accept) => lRemote = remote;
        lLocal.Set("Gems", 1L);
        lLocal.Synchronise();
        Assert.True(Wait(() => lRemote != null));
        Assert.Equal(9L, lRemote.Content["Coins"]);

        // A set with timestamp 1 is stale, and the error carries the server's current document.
        SetDocument lStale = Send(lClient, new SetDocument() { Name = lName, Timestamp = 1, DataStructureVersion = 1, Content = new CloudDocument() { Name = lName, Content = new Dictionary<string, object>() } });
        Assert.Equal(9L, ((TimestampMismatchConflictError)lStale.fuzznetError).Document.Content["Coins"]);
    }

    static CloudDocumentManager Synchronised(CloudDocumentManager lManager, Action<CloudDocumentManager> lChange)
    {
        bool lComplete = false;
        lManager.OnSynchronisationComplete += c => lComplete = true;
        // Any synchronisation error fails the test at once with its message.
        lManager.OnSynchronisationError += e => Assert.Fail(e.message);
        // With a change, a first sync brings the manager up to date, the flag is reset and the
        // change is synced in a second round; without one, a single sync runs.
        if (lChange != null)
        {
            lManager.Synchronise();
            Assert.True(Wait(() => lComplete));
            lComplete = false;
            lChange(lManager);
        }
        lManager.Synchronise();
        Assert.True(Wait(() => lComplete));
        return lManager;
    }

    [Fact]
    public void StaticDataIsFetchedThenServedFromTheCache()
    {
        // The file is written into the server's data folder before the cache asks for it.
        File.WriteAllText(Path.Combine(m_Server.DataFolder, "StaticData", "Tuning.json"), "{\"requiredServerVersion\":\"2\",\"Levels\":[1,2]}");
        SelnoRelStaticDataCache lCache = new SelnoRelStaticDataCache(SelnoRelterManager.Instance.GetSelnoRelter(), "Tuning");

        GetStaticDataResponse lData = null;
        lCache.GetLatestStaticData((e, d) => lData = d);
        Assert.True(Wait(() => lData != null));
        Assert.Equal("2", lData.Data["requiredServerVersion"]);

        // With the server unreachable, the second answer can only come from the cache, carrying
        // the same timestamp and both levels.
        SelnoRelterManager.Instance.GetSelnoRelter().endPointUrls = new List<string> { "127.0.0.1:1" };
        GetStaticDataResponse lCached = null;
        lCache.GetLatestStaticData((e, d) => lCached = d);
        Assert.True(Wait(() => lCached != null));
        Assert.Equal(lData.TimeStamp, lCached.TimeStamp);
        Assert.Equal(2, ((List<object>)lCached.Data["Levels"]).Count);
    }

    [Fact]
    public void AnalyticsSessionStartsLogsAndEnds()
    {
        SelnoRelterManager.Instance.GetSelnoRelter();
        AnalyticsManager.AllowFileCache = false;
        AnalyticsManager.Initialise("1.0.0", "player", new[] { "127.0.0.1:" + m_Server.Port }, 5, true);
        AnalyticsManager.LogEvent("Started");
        // Real time is waited out so the events fall at different moments of the session.
        DateTime lUntil = DateTime.Now.AddSeconds(1);
        Wait(() => DateTime.Now > lUntil);
        AnalyticsManager.LogEvent("RunEnded", new Dictionary<string, object> { { "Score", 10L } });
        lUntil = DateTime.Now.AddSeconds(0.5);
        Wait(() => DateTime.Now > lUntil);

        // Pausing the engine ends the analytics session, which logs the line waited for.
        Engine.Pause(true);
        Assert.True(Wait(() => Engine.Logs.Exists(l => l.Value.StartsWith("[FuzzyAnalytics]Ending session: "))));
        Assert.DoesNotContain(Engine.Logs, l => l.Value.Contains("FAS_NULL") || l.Value.Contains("Server FuzzNetError"));
        Assert.Empty(Errors);
    }
}

/// <summary>
/// The same sign-in flow against a fixture with a short session.
/// </summary>
public class SessionTests : EngineTest, IClassFixture<ShortSessionServer>
{
    public SessionTests(ShortSessionServer lServer)
    {
        lServer.PointClientHere();
    }

    [Fact]
    public void ClientSignsInWhenAskedAndAgainAfterTheSessionExpires()
    {
        AuthenticatedSelnoRelter lClient = SelnoRelterManager.Instance.GetSelnoRelter();
        GetTimestamp lRequest = new GetTimestamp() { Name = "Nothing" };
        bool lDone = false;
        lRequest.fuzznetRequestCompleteCallback = r => lDone = true;
        lClient.Send(lRequest);

        Assert.True(Wait(() => lDone));
        // The first send signs the client in; the unknown document gives NoSuchDocumentError.
        Assert.IsType<NoSuchDocumentError>(lRequest.fuzznetError);
        string lFirstSession = lClient.Session.SessionId;

        // The thread sleeps 1.2 s in real time, and the same request object is sent again.
        System.Threading.Thread.Sleep(1200);
        lDone = false;
        lClient.Send(lRequest);
        Assert.True(Wait(() => lDone));
        Assert.IsType<NoSuchDocumentError>(lRequest.fuzznetError);
        // A new session id shows the client signed in again.
        Assert.NotEqual(lFirstSession, lClient.Session.SessionId);
    }
}

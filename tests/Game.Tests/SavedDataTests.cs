/*
 * A cloud setting incremented on the client is forced to sync and then read back from the server's
 * UserBase document with a separate request.
 */
using EvneDor;
using EvneDor.CloudDocument.Core;
using Xunit;

public class SavedDataTests : EngineTest, IClassFixture<ServerProcess>
{
    public SavedDataTests(ServerProcess lServer)
    {
        lServer.PointClientHere();
    }

    [Fact]
    public void CloudSettingIsSavedToThePlayersServerDocument()
    {
        Create<SelnoRelterManager>("SelnoRel");
        Create<User>("User");

        // lSynced stays null until the callback runs, so the wait can tell "not yet" from a failed
        // sync.
        User.Instance.IncrementSettingCloud("NumberOfRuns", 3);
        bool? lSynced = null;
        User.Instance.CloudSyncForce(lOk => lSynced = lOk);
        Assert.True(Wait(() => lSynced != null));
        Assert.True(lSynced);
        int lRuns;
        Assert.True(User.Instance.GetSetting("NumberOfRuns", out lRuns));
        Assert.Equal(3, lRuns);

        GetDocument lRequest = new GetDocument() { Name = "UserBase", DataStructureVersion = 100 };
        bool lDone = false;
        lRequest.fuzznetRequestCompleteCallback = r => lDone = true;
        SelnoRelterManager.Instance.GetSelnoRelter().Send(lRequest);
        Assert.True(Wait(() => lDone));
        // The server document holds the count as a long, so the expected value is 3L.
        Assert.Equal(3L, ((GetDocumentResponse)lRequest.fuzznetResponse).Document.Content["NumberOfRuns"]);
    }
}

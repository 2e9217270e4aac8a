/*
 * Exercises an AssetBundleManager in testingAndDev mode, with a bundle database taken from
 * Resources and injected through Engine.SetField. The constructor gives each test a fresh manager
 * whose manifest load has already finished. The Load helper starts a bundle load, runs the engine
 * until it is done, and then returns the manager's loaded bundle, or null if there is none. The
 * tests cover load states, reference counts on unload, download errors, and a DatabasePlayerView
 * that keeps serving bundle assets after the manager unloads the bundle.
 */
using BrivaRo.LorraNor;
using BrivaRo.LorraNor.Modules.AssetSeparatorModule;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

public class AssetBundleTests : EngineTest
{
    readonly AssetBundleManager m_Manager;

    public AssetBundleTests()
    {
        m_Manager = Create<AssetBundleManager>("AssetBundleManager");
        Engine.SetField(m_Manager, "m_AssetDatabase", Resources.Load<AssetBundleDatabase>("AssetBundleDatabase"));
        AssetBundleLoadAssetOperation lManifest = m_Manager.Initialize(AssetBundleManager.ServerType.testingAndDev, false);
        // Every test relies on the manifest having loaded, so if it does not finish within the
        // limit given to RunUntil, this assertion fails before any test body runs.
        Assert.True(Engine.RunUntil(lManifest.IsDone, 10));
    }

    LoadedAssetBundle Load(string lName)
    {
        LoadAssetBundleOperation lOperation = m_Manager.LoadAssetBundle(lName, 0);
        Assert.True(Engine.RunUntil(lOperation.IsDone, 10));
        string lError;
        return m_Manager.GetLoadedAssetBundle(lName, out lError);
    }

    [Fact]
    public void BundleIsLoadedWithItsDatabaseInfoAndAnAssetLoadCompletes()
    {
        LoadedAssetBundle lBundle = Load("ui.hd");

        Assert.Equal("ui.hd", lBundle.m_DatabaseInfo.FullName);
        Assert.Equal("Separator", lBundle.m_DatabaseInfo.EnabledModuleInfo[0].EditorTypeName);
        Assert.Equal(AssetBundleManager.LoadedState.UsingBundle, m_Manager.GetLoadedState("ui.hd"));

        AssetBundleLoadedArgs lLoaded = null;
        AssetBundleLoadAssetOperation lOperation = m_Manager.LoadAssetAsync("ui.hd", "Menu", typeof(TextAsset), -1, a => lLoaded = a);
        Assert.True(Engine.RunUntil(() => lLoaded != null, 10));
        Assert.Same(lBundle, lLoaded.loadedBundle);
        Assert.Equal("Menu", lOperation.GetAsset<TextAsset>().text);

        m_Manager.UnloadAssetBundle("ui.hd");
        Assert.Equal(AssetBundleManager.LoadedState.eInCache, m_Manager.GetLoadedState("ui.hd"));
    }

    [Fact]
    public void UnknownOrUndownloadedBundleReportsAnError()
    {
        Assert.Equal(AssetBundleManager.LoadedState.NotLoaded, m_Manager.GetLoadedState("volcano"));
        // Volcano starts NotLoaded and desert starts Undownloaded. Both loads must still finish,
        // because Load asserts IsDone, yet they give no bundle and leave a download error.
        Assert.Equal(AssetBundleManager.LoadedState.Undownloaded, m_Manager.GetLoadedState("desert"));

        Assert.Null(Load("volcano"));
        Assert.NotNull(m_Manager.GetDownloadError("volcano"));
        Assert.Null(Load("desert"));
        Assert.NotNull(m_Manager.GetDownloadError("desert"));
    }

    [Fact]
    public void BundleStaysLoadedUntilEveryReferenceIsDropped()
    {
        Load("jungle");
        Load("jungle");

        m_Manager.UnloadAssetBundle("jungle");
        // Two Load calls give two references, so the first unload must leave the bundle in use,
        // and only the second moves it to eInCache.
        Assert.Equal(AssetBundleManager.LoadedState.UsingBundle, m_Manager.GetLoadedState("jungle"));
        m_Manager.UnloadAssetBundle("jungle");
        Assert.Equal(AssetBundleManager.LoadedState.eInCache, m_Manager.GetLoadedState("jungle"));
    }

    [Fact]
    public void SeparatedAssetViewServesBundledAssetsAndFallsBackToResources()
    {
        DatabasePlayerView lView = DatabasePlayerView.CreateAndInitialise("jungle", false);
        Load("jungle");
        lView.StartCoroutine(lView.LoadAssetsFromBundle("jungle"));
        Assert.True(Engine.RunUntil(() => lView.BundleAssetState == DatabasePlayerView.eBundleAssetState.Loaded, 10));
        // The manager drops the bundle before the view is queried, so the Sign asset below must
        // still be served by the view after that release.
        m_Manager.UnloadAssetBundle("jungle");

        Assert.Equal("Sign from bundle", ((TextAsset)lView.Load("Props/Sign", typeof(TextAsset))).text);
        Assert.Equal("Local prop", ((TextAsset)lView.Load("Props/Local", typeof(TextAsset))).text);
        IResourceRequestCheck(lView);

        lView.UnloadBundleAssets();
        Assert.Equal(DatabasePlayerView.eBundleAssetState.Unloaded, lView.BundleAssetState);
        Assert.Null(DatabasePlayerView.CreateAndInitialise("volcano", false));
    }

    static void IResourceRequestCheck(DatabasePlayerView lView)
    {
        BrivaRo.TalnoDex.IResourceAdapterRequest lRequest = lView.LoadAsync("Props/Sign", typeof(TextAsset));
        Assert.True(lRequest.IsDone());
        Assert.Equal("Sign from bundle", ((TextAsset)lRequest.Asset).text);
    }
}

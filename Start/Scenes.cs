// What the game's two scenes hold, as the engine would load them: scene 0 the landing scene,
// scene 1 the race track with the root objects the game's code expects.
using BrivaRo.LorraNor;
using EvneDor;
using UnityEngine;
using UnityEngine.Host;

public static class Scenes
{
    public static void Register()
    {
        Engine.RegisterScene(0, "Landing", BuildLanding);
        Engine.RegisterScene(1, "RaceTrack", BuildRaceTrack);
    }

    static void BuildLanding()
    {
        new GameObject("LandingSceneController").AddComponent<LandingSceneController>();
    }

    static void BuildRaceTrack()
    {
        new GameObject("SelnoRel").AddComponent<SelnoRelterManager>();
        new GameObject("User").AddComponent<User>();
        new GameObject("AspectControl").AddComponent<AspectControl>();
        new GameObject("SwipeInterpreter").AddComponent<SwipeInterpreter>();

        GameObject lAudioPool = new GameObject("AudioPoolManager");
        lAudioPool.AddComponent<AudioPoolManager>();
        new GameObject("AudioListener").AddComponent<AudioListener>().transform.parent = lAudioPool.transform;

        GameObject lAssetBundles = new GameObject("AssetBundleManager");
        lAssetBundles.AddComponent<AssetBundleManager>();
        lAssetBundles.AddComponent<AssetBundleController>();
    }
}

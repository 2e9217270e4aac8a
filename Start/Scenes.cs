// What the game's two scenes hold, as the engine would load them: scene 0 the landing scene,
// scene 1 the race track with the root objects the game's code expects: the server client and
// the saved data first, then every concrete manager (a singleton class of the game) once, the
// camera, and "UI Root" holding every screen (an object named after its class, over a child panel
// named as the screen asks), the other panels the UI looks up by name, and the UI itself. A class whose data ships as
// Resources/Scene/<class>.prefab (a panel: <name>.prefab) is made from it. References the scene would have set are then
// filled by the host's one rule (UnityEngine.Host.SceneReferences).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrivaRo.LorraNor;
using EvneDor;
using UnityEngine;
using UnityEngine.Host;

public static class Scenes
{
    /// <summary>Panels the UI shows and hides by name that no screen stands on.</summary>
    static readonly string[] kPanels =
    {
        "Wait", "Fade", "Flash", "CutsceneFlash", "Resume", "Crack", "Dirt", "Leaves", "Smokescreen", "NearMiss", "Result",
        "ToastMessage", "HUDEndless", "HUDBoss", "BoostStartGauge", "BoostPanel", "Download", "DownloadDifficulty", "Purchase",
        "Power", "MysteryBox", "Awards", "CustomisationPanel", "ScoreProgress_Normal", "ScoreProgress_Complete", "CameraFXDebug",
        "Tutorial_SwipeLeft",
    };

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
        SceneReferences.Reset();
        Root(typeof(SelnoRelterManager));
        Root(typeof(User));

        GameObject lCamera = Root(typeof(Camera), "Main Camera");
        lCamera.tag = "MainCamera";
        lCamera.AddComponent<AudioListener>();
        Root(typeof(AssetBundleController), "AssetBundleManager").AddComponent<AssetBundleManager>();

        Assembly lGame = typeof(GameController).Assembly;
        foreach (Type lType in lGame.GetTypes().Where(IsManager).OrderBy(t => t.Name))
        {
            if (UnityEngine.Object.FindObjectOfType(lType) == null)
            {
                Root(lType);
            }
        }

        GameObject lUIRoot = new GameObject("UI Root");
        foreach (Type lType in lGame.GetTypes().Where(t => t.IsSubclassOf(typeof(UIScreen)) && !t.IsAbstract && !t.ContainsGenericParameters).OrderBy(t => t.Name))
        {
            GameObject lScreen = Root(lType);
            lScreen.transform.parent = lUIRoot.transform;
            string lPanel = ((UIScreen)lScreen.GetComponent(lType)).ScreenName;
            if (!string.IsNullOrEmpty(lPanel) && lScreen.transform.Find(lPanel) == null)
            {
                new GameObject(lPanel, typeof(UIPanel)).transform.parent = lScreen.transform;
            }
        }
        foreach (string lName in kPanels)
        {
            if (!lUIRoot.GetComponentsInChildren<UIPanel>(true).Any(p => p.name == lName))
            {
                GameObject lPanel = SceneReferences.CreateFromData(lName) ?? new GameObject(lName);
                lPanel.name = lName;
                if (lPanel.GetComponent<UIPanel>() == null)
                {
                    lPanel.AddComponent<UIPanel>();
                }
                lPanel.transform.parent = lUIRoot.transform;
            }
        }
        // Last, so that every screen has woken before the UI hides the panels.
        GameObject lUI = Root(typeof(UI));
        lUI.transform.parent = lUIRoot.transform;
        lUI.AddComponent<UICamera>();

        SceneReferences.Fill(UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject).ToArray());
        SceneReferences.FillAssets = true;
    }

    static bool IsManager(Type lType)
    {
        if (lType.IsAbstract || lType.ContainsGenericParameters || typeof(UIScreen).IsAssignableFrom(lType))
        {
            return false;
        }
        for (Type lBase = lType.BaseType; lBase != null; lBase = lBase.BaseType)
        {
            if (lBase.IsGenericType && lBase.GetGenericTypeDefinition() == typeof(SingletonMonoBehaviour<>))
            {
                return lBase.GetGenericArguments()[0] == lType && lType != typeof(UI);
            }
        }
        return false;
    }

    static GameObject Root(Type lType, string lName = null)
    {
        GameObject lObject = Create(lType, lName ?? lType.Name);
        SceneReferences.SceneInstances.Add(lObject.GetComponent(lType));
        return lObject;
    }

    /// <summary>An object with the class, made from its data where some ships.</summary>
    static GameObject Create(Type lType, string lName)
    {
        GameObject lObject = SceneReferences.CreateFromData(lType.Name) ?? new GameObject(lName);
        lObject.name = lName;
        if (lObject.GetComponent(lType) == null)
        {
            lObject.AddComponent(lType);
        }
        return lObject;
    }
}

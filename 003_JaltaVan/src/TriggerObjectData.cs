using FFSectionBundle;
using UnityEngine;

public class TriggerObjectData : TrackObjectData {
    public static Vector3 kDefaultTriggerSize = new Vector3(20.0f, 50.0f, 0.1f);

    [HideInInspector]
    public int layer;

    public string triggerName;

    // This can't be directly tied to the tag as currently our code uses both the name and tag in
    // various places.
    [HideInInspector]
    public string tag;

    [HideInInspector]
    public Vector3 size = kDefaultTriggerSize;

    public override bool destroyOnBoostEnd { get { return false; } }

    /// <summary>
    /// Create a default trigger.
    /// </summary>
    /// <returns>A default trigger, does nothing.</returns>
    public static TriggerObjectData CreateDefault() {
        var trig = new GameObject("Trigger UNNAMED").AddComponent<TriggerObjectData>();
        trig.layer = 14;
        return trig;
    }

    /// <summary>
    /// Create a tutorial zone
    /// </summary>
    /// <returns>A trigger which activates a tutorial</returns>
    public static TriggerObjectData CreateTutorialZone() {
        var tut = new GameObject("Tutorial UNNAMED").AddComponent<TriggerObjectData>();
        tut.layer = 14;
        tut.tag = "Trigger_Tutorial";
        return tut;
    }

    /// <summary>
    /// Create a render transition zone.
    /// </summary>
    /// <returns>A trigger which transitions the render mode on when hugo passes</returns>
    public static TriggerObjectData CreateRenderTransition() {
        var tut = new GameObject("RenderTransition UNNAMED").AddComponent<TriggerObjectData>();
        tut.layer = 14;
        tut.tag = "Trigger_RenderTransition";
        return tut;
    }

    /// <summary>
    /// Create a skateboard warning zone.
    /// </summary>
    /// <returns>A trigger which warns of a skateboard segment when hugo passes</returns>
    public static TriggerObjectData CreateSkateboardWarning() {
        var tut = new GameObject("GrindAlert UNNAMED").AddComponent<TriggerObjectData>();
        tut.layer = 14;
        tut.tag = "Trigger_GrindRail";
        return tut;
    }

    /// <summary>
    /// Create a knocker move trigger.
    /// </summary>
    /// <returns>A trigger which makes a knocker move left or right</returns>
    public static TriggerObjectData CreateKnocker(bool pMoveLeft) {
        var knockerTrigger = new GameObject("GrindAlert UNNAMED").AddComponent<TriggerObjectData>();
        knockerTrigger.layer = 14;
        knockerTrigger.tag = "Trigger_Knocker";
        knockerTrigger.triggerName = "Knocker " + (pMoveLeft ? "Left" : "Right");
        knockerTrigger.size = new Vector3(3f, kDefaultTriggerSize.y, 0.5f);
        return knockerTrigger;
    }

    /// <summary>
    /// Create tunnel enter/exit trigger.
    /// </summary>
    /// <returns>A trigger which makes Hugo enter/exit a tunnel</returns>
    public static TriggerObjectData CreateTunnelEnterExit(bool pIsEntrance, bool pIsTallTunnel = false)
    {
        var tunnelTrigger = new GameObject("GrindAlert UNNAMED").AddComponent<TriggerObjectData>();
        tunnelTrigger.layer = 14;
        tunnelTrigger.tag = pIsTallTunnel? "Trigger_TallTunnel" : "Trigger_Tunnel";
        tunnelTrigger.triggerName = "TriggerTunnel" + (pIsEntrance ? "Enter" : "Exit");
        tunnelTrigger.size = new Vector3(10f, 4f, 4f);
        tunnelTrigger.splineOffsetPos = new Vector2(0, tunnelTrigger.size.y / 2);
        return tunnelTrigger;
    }

    public override void MirrorAboutSpline() {
        base.MirrorAboutSpline();
        TrackSystemHelper.TryMirrorAssetPath(triggerName, out triggerName);
    }
}
